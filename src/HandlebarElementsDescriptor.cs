/*
 * Lists the transforms that get reparented under the vehicle's handlebar.
 */
using UnityEngine;

public class HandlebarElementsDescriptor : MonoBehaviour
{
    public Transform[] handlebarElements;
}
