/*
 * Marker component for a vehicle's handlebar, the parent for handlebar light elements.
 */
using UnityEngine;

public class HandlebarDescriptor : MonoBehaviour
{
}
