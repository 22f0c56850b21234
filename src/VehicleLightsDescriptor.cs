/*
 * Inspector-filled description of one vehicle's light prefab: the Light components of each lamp
 * type, the blink interval and the names of lamp materials. The controller reads these arrays
 * through the read-only properties when it groups lamps by type, reads BlinkTime from the main
 * vehicle's descriptor, and reads Vehicle.mainSkinnedMesh as the renderer for the lamps.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VehicleLightsDescriptor : MonoBehaviour
{
    public string[] materialNames;
    /// <summary>
    /// Only the main vehicle's value is read by the controller, for every blinker.
    /// </summary>
    public float blinkTime = 0.5f;
    public Light[] positionLights;
    public Light[] beamLights;
    public Light[] fullBeamLights;
    public Light[] rearFogLights;
    public Light[] frontFogLights;
    public Light[] leftBlinkerLights;
    public Light[] rightBlinkerLights;
    public Light[] rearGearLights;
    public Light[] brakeLights;
    public Light[] rearEmergencyLights;
    public Light[] rotatingLights;
    public Light[] frontWorkLights;
    public Light[] backWorkLights;

    // Aux
    private VehicleMeshDescriptor vehicle;

    /// <summary>
    /// Returns the distinct shared materials of the main skinned mesh whose names are listed in
    /// materialNames, comparing names with the " (Instance)" suffix removed. Example: "Lamp
    /// (Instance)" matches the entry "Lamp". Null slots and repeated materials are skipped.
    /// </summary>
    public List<Material> LightsMaterial
    {
        get
        {
            List<Material> result = new List<Material>();
            Material[] materials = Vehicle.mainSkinnedMesh.sharedMaterials;
            foreach (Material mat in materials)
            {
                if (!mat.IsNull() && materialNames.Contains(mat.name.Replace(" (Instance)", "")) &&
                    !result.Contains(mat))
                {
                    result.Add(mat);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Found lazily among the parent's children, including inactive ones, and cached after the
    /// first successful lookup. This requires the prefab to be parented under the vehicle first, as
    /// AddChild does in the controller.
    /// </summary>
    public VehicleMeshDescriptor Vehicle
    {
        get
        {
            if (vehicle.IsNull())
                vehicle = transform.parent.GetComponentInChildren<VehicleMeshDescriptor>(true);
            return vehicle;
        }
    }

    public Light[] PositionLights
    {
        get => positionLights;
    }

    public Light[] BeamLights
    {
        get => beamLights;
    }

    public Light[] FullBeamLights
    {
        get => fullBeamLights;
    }

    public Light[] RearFogLights
    {
        get => rearFogLights;
    }

    public Light[] FrontFogLights
    {
        get => frontFogLights;
    }

    public Light[] LeftBlinkerLights
    {
        get => leftBlinkerLights;
    }

    public Light[] RightBlinkerLights
    {
        get => rightBlinkerLights;
    }

    public Light[] RearGearLights
    {
        get => rearGearLights;
    }

    public Light[] BrakeLights
    {
        get => brakeLights;
    }

    public Light[] RearEmergencyLights
    {
        get => rearEmergencyLights;
    }

    public Light[] RotatingLights
    {
        get => rotatingLights;
    }

    public Light[] FrontWorkLights
    {
        get => frontWorkLights;
    }

    public Light[] BackWorkLights
    {
        get => backWorkLights;
    }

    public float BlinkTime
    {
        get => blinkTime;
    }
}
