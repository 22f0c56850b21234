/*
 * Points at the skinned mesh whose materials carry the light shader properties.
 */
using UnityEngine;

public class VehicleMeshDescriptor : MonoBehaviour
{
    public SkinnedMeshRenderer mainSkinnedMesh;
}
