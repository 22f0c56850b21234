// Stand-in for the simulator's vehicle dynamics (VehicleDynamics): the interior components the lights
// controller reads, and one class that plays all of them, its state set by hand.
namespace VehicleDynamics
{
    public interface IVehicle
    {
        T GetInteriorComponent<T>();
    }

    public interface IGearbox
    {
        int Gear();
    }

    public interface IVehicleBrakes
    {
        float FrontBrake { get; }
        float RearBrake { get; }
    }

    public enum IgnitionStatus
    {
        Off,
        On
    }

    public interface IIgnitionController
    {
        IgnitionStatus Status { get; }
    }

    public interface IVehicleInput
    {
        bool IsBraking();
        bool IsHiddenBrake();
    }

    public class VehicleDynamicsStandIn : IVehicle, IGearbox, IVehicleBrakes, IIgnitionController, IVehicleInput
    {
        public int CurrentGear { get; set; }
        public float FrontBrake { get; set; }
        public float RearBrake { get; set; }
        public IgnitionStatus Status { get; set; }
        public bool Braking { get; set; }
        public bool HiddenBrake { get; set; }

        public T GetInteriorComponent<T>()
        {
            return this is T component ? component : default;
        }

        public int Gear()
        {
            return CurrentGear;
        }

        public bool IsBraking()
        {
            return Braking;
        }

        public bool IsHiddenBrake()
        {
            return HiddenBrake;
        }
    }
}
