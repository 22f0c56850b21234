// Stand-in for the simulator's vehicle factories (VehicleFactory): the factory service, a factory that hands
// out the lights of its vehicle's prefab, and the spawned vehicle that the vehicle service holds.
using UnityEngine;
using VehicleDynamics;

namespace VehicleFactory
{
    public interface IVehicleFactoryService
    {
        PrefabFactory MotorVehicleFactory { get; }
        PrefabFactory[] TrailerFactories { get; }
    }

    public class VehicleFactoryService : IVehicleFactoryService
    {
        public PrefabFactory MotorVehicleFactory { get; set; }
        public PrefabFactory[] TrailerFactories { get; set; }
    }

    public class PrefabFactory
    {
        // The lights that the vehicle's prefab holds, set by the host.
        public VehicleLightsDescriptor LightsPrefab { get; set; }

        public VehicleLightsDescriptor InstantiateLights()
        {
            return LightsPrefab;
        }
    }

    public class SpawnedVehicle : MonoBehaviour
    {
        public string Id { get; set; }
        public IVehicle Dynamics { get; set; }

        public void AddChild(Transform child)
        {
            child.SetParent(transform);
        }

        public T GetComponentInVehicle<T>()
        {
            return GetComponentInChildren<T>(true);
        }
    }
}
