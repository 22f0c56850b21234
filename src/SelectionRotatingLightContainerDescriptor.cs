/*
 * Holds the transforms under which a vehicle's rotating lights are placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SelectionRotatingLightContainerDescriptor : MonoBehaviour
{
    public List<Transform> selectionRotatingLightContainers;
}
