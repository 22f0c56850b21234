/*
 * The lights controller's contract: readiness, each light's status, and enabling or disabling a
 * light by ID.
 */
using System;

public interface IVehicleLightsController
{
    bool IsReady { get; }
    event Action OnReady;
    bool GetLightStatus(VehicleLightsController.LightID lightID);
    void SetLightEnabled(VehicleLightsController.LightID lightID, bool IsEnabled);
}
