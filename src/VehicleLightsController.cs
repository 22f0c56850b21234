/*
 * Drives the lamps of the main vehicle and its trailers: it instantiates a light prefab per
 * vehicle from the factories, groups every descriptor's Light components by LightID into
 * VehicleLight entries, and re-evaluates each entry every frame in Update. Setup waits until the
 * vehicle service is ready, runs once in InitializeLights, then raises OnReady. Each entry pairs
 * an on-condition (a button with the ignition on, braking, or reverse gear) with a set method.
 * Blinkers and warnings run blink coroutines tracked in blinkCoroutines, and the rotary button
 * toggles a bool on the vehicle's Animator. OnDestroy drops the subscriptions and collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using VehicleFactory;
using Zenject;
using Object = System.Object;


public class VehicleLightsController :  MonoBehaviour, IVehicleLightsController, IInitializable, IInitializeInScene
{


    /// <summary>
    /// Fixed set of light identifiers used as dictionary keys. The private constructor means the
    /// static instances below are the only ones that exist.
    /// </summary>
    public class LightID
    {
        private LightID(int inputAction)
        {
            this.inputAction = inputAction;
        }

        /// <summary>
        /// InputAction is the button polled by CreateTurnOnLightCondition and the one the rotary
        /// subscription listens to. Brake and RearGear never poll theirs: they switch on from
        /// IsBraking and from a negative gear.
        /// </summary>
        public static LightID SideLight = new LightID(8);
        public static LightID DippedBeam = new LightID(9);
        public static LightID FullBeam = new LightID(10);
        public static LightID FrontFog = new LightID(13);
        public static LightID RearFog = new LightID(14);
        public static LightID LeftBlinker = new LightID(11);
        public static LightID RightBlinker = new LightID(12);
        public static LightID Warning = new LightID(7);
        public static LightID Brake = new LightID(0);
        public static LightID RearGear = new LightID(53);
        public static LightID Emergency = new LightID(247);
        public static LightID Rotary = new LightID(RotaryActionName);
        public static LightID LightBurst = new LightID(267);
        /// <summary>
        /// FrontWorkLight and BackWorkLight share one action value, so the same button turns both
        /// on. They remain separate dictionary keys because Equals compares references; only their
        /// hash codes match.
        /// </summary>
        public static LightID FrontWorkLight = new LightID(274);
        public static LightID BackWorkLight = new LightID(274);

        private int inputAction;

        public int InputAction
        {
            get => inputAction;
            set => inputAction = value;
        }

        /// <summary>
        /// Falls back to reference equality, so two ids are equal only when they are the same
        /// static instance, whatever their InputAction.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is LightID))
                return false;
            return base.Equals(obj);
        }

        /// <summary>
        /// The hash is the action value, so ids sharing a value land in the same bucket and are
        /// then told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return inputAction;
        }
    }

    public bool IsReady { get; private set; }
    public event Action OnReady;

    [Inject]
    private IVehicleFactoryService vehicleFactoryService;

    [Inject]
    private ICoroutineService coroutineService;

    [Inject]
    private IVehicleService vehicleService;

    [Inject]
    private IInputService inputService;

    private IVehicle vehicleQuery;
    private IVehicle lastTrailerQuery;
    private IGearbox gearboxMainVehicle;
    private IVehicleBrakes brakesMainVehicle;
    private IIgnitionController ignitionMainVehicle;
    private VehicleLightsDescriptor vehicleLights;
    private const string AnimationBoolName = "Rotate";
    private Animator _animator;
    private const int RotaryActionName = 248;

    /// <summary>
    /// Holds the main vehicle's input and, when trailers exist, the last trailer's input. IsBraking
    /// checks every entry.
    /// </summary>
    private List<IVehicleInput> vehicleInputs = new List<IVehicleInput>();
    /// <summary>
    /// Index 0 is always the main vehicle's descriptor, because InstantiateLightsPrefabs adds it
    /// first. Blink timing is read from it.
    /// </summary>
    private List<VehicleLightsDescriptor> descriptors = new List<VehicleLightsDescriptor>();
    private Dictionary<LightID, VehicleLight> lights = new Dictionary<LightID, VehicleLight>();
    /// <summary>
    /// At most one running blink enumerator per light, so StopBlink can find and stop it.
    /// </summary>
    private Dictionary<LightID, IEnumerator<float>> blinkCoroutines = new Dictionary<LightID, IEnumerator<float>>();


    public void Initialize()
    {
    }

    /// <summary>
    /// Zenject calls this after field injection, so the services are set before the orchestrator
    /// subscription is made.
    /// </summary>
    [Inject]
    void Init(IOrchestrator o)
    {
        SubscribeToFlow(o);
    }

    private void SubscribeToInput()
    {
        inputService.SubscribeButtonPressed(OnRotaryInputPressed, LightID.Rotary.InputAction);
        inputService.SubscribeButtonReleased(OnRotaryInputReleased, LightID.Rotary.InputAction);
    }

    private void OnRotaryInputPressed(InputEventData obj)
    {
        AnimateRotatingLights(true);
    }

    private void OnRotaryInputReleased(InputEventData obj)
    {
        AnimateRotatingLights(false);
    }

    /// <summary>
    /// service is null when InitializeInScene calls this directly. It is non-null when this runs as
    /// the OnServiceReady handler, which then detaches itself so setup runs once.
    /// </summary>
    private void InitializeLights(IService service)
    {
        if (service.IsNotNull())
        {
            vehicleService.OnServiceReady -= InitializeLights;
        }
        
        vehicleService.OnCompletedSpawn += OnSpawn;

        // The gearbox, ignition and brakes must be fetched before InitLights, because the
        // on-conditions it builds read these fields.
        vehicleQuery = vehicleService.MainVehicle.Dynamics;
        vehicleInputs.Add(vehicleQuery.GetInteriorComponent<IVehicleInput>());
        gearboxMainVehicle = vehicleQuery.GetInteriorComponent<IGearbox>();
        ignitionMainVehicle = vehicleQuery.GetInteriorComponent<IIgnitionController>();
        brakesMainVehicle = vehicleQuery.GetInteriorComponent<IVehicleBrakes>();

        // Order matters: the prefabs fill descriptors and vehicleLights, which InitLights reads;
        // InitLights must exist before PositionRotatingLights checks for the Rotary entry. IsReady
        // and OnReady follow only after everything is in place.
        InstantiateLightsPrefabs();
        InitLights();
        PositionRotatingLights();
        PositionHandlebarLights();
        SubscribeToInput();
        IsReady = true;
        OnReady?.Invoke();
    }

    /// <summary>
    /// After a spawn completes, the rotator animation is resynced with the rotary light's current
    /// status.
    /// </summary>
    private void OnSpawn()
    {
        CheckInputAndRotatingLightStatus();
    }


    private void InstantiateLightsPrefabs()
    {
        // Starts a fresh list so the main vehicle's descriptor sits at index 0.
        descriptors = new List<VehicleLightsDescriptor>();
        vehicleLights = vehicleFactoryService.MotorVehicleFactory.InstantiateLights();
        vehicleService.MainVehicle.AddChild(vehicleLights.transform);
        descriptors.Add(vehicleLights);

        var count = vehicleService.Trailers.Length;

        if (count < 1)
            return;

        for (var index = 0; index < vehicleService.Trailers.Length; index++)
        {
            // Each trailer's lights come from the factory at the same index. A trailer whose
            // factory returns no lights is skipped but still counts toward count.
            var trailerLights = vehicleFactoryService.TrailerFactories[index].InstantiateLights();
            if (!trailerLights.IsNotNull()) continue;
            vehicleService.Trailers[index].AddChild(trailerLights.transform);
            descriptors.Add(trailerLights);
        }

        // Only the last trailer's input is added. It is added even when that trailer had no light
        // prefab.
        lastTrailerQuery = vehicleService.Trailers[count - 1].Dynamics;
        vehicleInputs.Add(lastTrailerQuery.GetInteriorComponent<IVehicleInput>());
    }

    /// <summary>
    /// Moves each rotating light into the matching container on the vehicle, by index, and resets
    /// its local position.
    /// </summary>
    private void PositionRotatingLights()
    {
        var positionContainers = vehicleService.MainVehicle.GetComponentInVehicle<SelectionRotatingLightContainerDescriptor>();

        if (!positionContainers.IsNotNull())
            return;

        List<Transform> rotatingLightsContainer = positionContainers.selectionRotatingLightContainers;

        for (int i = 0; i < rotatingLightsContainer.Count; i++)
        {
            if (rotatingLightsContainer[i].IsNull())
            {
                Debug.LogWarning("Rotary container is missing: " + i);
                continue;
            }

            // This count check runs inside the loop, so a mismatch skips every slot. Example: with
            // 2 containers and 3 rotating lights, two warnings are logged and nothing is
            // reparented.
            if (rotatingLightsContainer.Count != vehicleLights.RotatingLights.Length)
            {
                Debug.LogWarning("VehicleLightsDescriptor" + vehicleLights.RotatingLights.Length +
                                 " lenght and SelectionRotatingLightContainerDescriptor " +
                                 rotatingLightsContainer.Count + " length is different.");
                continue;
            }

            vehicleLights.RotatingLights[i].transform.SetParent(rotatingLightsContainer[i]);
            vehicleLights.RotatingLights[i].transform.localPosition = Vector3.zero;
        }

        _animator = vehicleService.MainVehicle.GetComponentInVehicle<Animator>();

        if (_animator)
        {
            // The animation starts off and is then set from the rotary light's status by the call
            // below.
            _animator.SetBool(AnimationBoolName, false);
        }
        else
        {
            Debug.LogWarning("Animator is null in " + vehicleService.MainVehicle.Id);
        }

        CheckInputAndRotatingLightStatus();
    }
    
    private void PositionHandlebarLights()
    {   
        // Both lookups are passed as delegates, so VehicleLightsUtils decides whether and when to
        // run them.
        Func<HandlebarDescriptor> getMotorcycleHandlebar = vehicleService.MainVehicle.GetComponentInVehicle<HandlebarDescriptor>;
        Func<HandlebarElementsDescriptor> getHandlebarElement = vehicleLights.GetComponent<HandlebarElementsDescriptor>;
        VehicleLightsUtils.PositionHandlebarLights(getMotorcycleHandlebar, getHandlebarElement);
    }
    
    private void CheckInputAndRotatingLightStatus()
    {
        // Rotary exists only when the main prefab has rotating lights (see CheckAndAdd), so
        // vehicles without them are left untouched.
        if (lights.ContainsKey(LightID.Rotary))
        {
            var status = GetLightStatus(LightID.Rotary);
            AnimateRotatingLights(status);
        }
    }

    /// <summary>
    /// Does nothing when no Animator was found on the vehicle.
    /// </summary>
    private void AnimateRotatingLights(bool status)
    {
        if (_animator != null)
        {
            _animator.SetBool(AnimationBoolName, status);
        }
    }


    private void InitLights()
    {
        // One main skinned mesh per descriptor, in descriptor order, shared by every entry. The
        // string argument of each entry is a per-light suffix.
        List<SkinnedMeshRenderer> rnd = LoadRenderer();

        lights.Clear();

        lights.Add(LightID.SideLight,
            new VehicleLight(LightID.SideLight, "_Position", rnd,
                CreateTurnOnLightCondition(LightID.SideLight.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.SideLight)));

        lights.Add(LightID.DippedBeam,
            new VehicleLight(LightID.DippedBeam, "_Dips", rnd,
                CreateTurnOnLightCondition(LightID.DippedBeam.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.DippedBeam)));

        lights.Add(LightID.FullBeam,
            new VehicleLight(LightID.FullBeam, "_Beams", rnd,
                CreateTurnOnLightCondition(LightID.FullBeam.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.FullBeam)));

        // Keyed under LightBurst but built from the FullBeam id, suffix and lamps. Its set method
        // is SetLightBurst, so pressing the burst button drives the full-beam lamps.
        lights.Add(LightID.LightBurst,
            new VehicleLight(LightID.FullBeam, "_Beams", rnd,
                CreateTurnOnLightCondition(LightID.LightBurst.InputAction),
                SetLightBurst, AllLightsOfType(LightID.FullBeam)));

        lights.Add(LightID.FrontFog,
            new VehicleLight(LightID.FrontFog, "_FFog", rnd,
                CreateTurnOnLightCondition(LightID.FrontFog.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.FrontFog)));

        lights.Add(LightID.RearFog,
            new VehicleLight(LightID.RearFog, "_BFog", rnd,
                CreateTurnOnLightCondition(LightID.RearFog.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.RearFog)));

        lights.Add(LightID.LeftBlinker,
            new VehicleLight(LightID.LeftBlinker, "_LBlinker", rnd,
                CreateTurnOnLightCondition(LightID.LeftBlinker.InputAction),
                SetBlinker, AllLightsOfType(LightID.LeftBlinker)));

        lights.Add(LightID.RightBlinker,
            new VehicleLight(LightID.RightBlinker, "_RBlinker", rnd,
                CreateTurnOnLightCondition(LightID.RightBlinker.InputAction),
                SetBlinker, AllLightsOfType(LightID.RightBlinker)));

        lights.Add(LightID.Warning,
            new VehicleLight(LightID.Warning, "", rnd,
                CreateTurnOnLightCondition(LightID.Warning.InputAction),
                SetWarnings, AllLightsOfType(LightID.Warning)));

        lights.Add(LightID.Brake,
            new VehicleLight(LightID.Brake, "_Brakes", rnd,
                IsBraking,
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.Brake)));

        lights.Add(LightID.FrontWorkLight,
            new VehicleLight(LightID.FrontWorkLight, "_B", rnd,
                CreateTurnOnLightCondition(LightID.FrontWorkLight.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.FrontWorkLight)));

        lights.Add(LightID.BackWorkLight,
            new VehicleLight(LightID.BackWorkLight, "_G", rnd,
                CreateTurnOnLightCondition(LightID.BackWorkLight.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.BackWorkLight)));
    

        // Emergency and Rotary are kept only when the main prefab actually has those lamps. The
        // VehicleLight is still constructed first and discarded otherwise.
        CheckAndAdd(LightID.Emergency,
            new VehicleLight(LightID.Emergency, "_Emergency", rnd,
                CreateTurnOnLightCondition(LightID.Emergency.InputAction),
                SetBlinker, AllLightsOfType(LightID.Emergency)), vehicleLights.RearEmergencyLights);

        CheckAndAdd(LightID.Rotary,
            new VehicleLight(LightID.Rotary, "_R", rnd,
                CreateTurnOnLightCondition(LightID.Rotary.InputAction),
                SetLightsDefaultBehaviour, AllLightsOfType(LightID.Rotary)), vehicleLights.RotatingLights);

        // RearGear is lit while the gear is below zero, which is only possible when the main
        // vehicle has a gearbox.
        if (gearboxMainVehicle != null)
        {
            lights.Add(LightID.RearGear,
                new VehicleLight(LightID.RearGear, "_BackGear", rnd,
                    () => gearboxMainVehicle.Gear() < 0,
                    SetLightsDefaultBehaviour, AllLightsOfType(LightID.RearGear)));
        }


        // After building, every entry is run once with true. Update later passes false each frame.
        foreach (var li in lights.Values) li.DoSetMethod(true);
    }

    /// <summary>
    /// Every caller here uses the default, so each button-driven light also needs the ignition not
    /// to be Off. The ignition and the button are read when the condition runs, not when it is
    /// built.
    /// </summary>
    private Func<bool> CreateTurnOnLightCondition(int actionId, bool needsKeyContact = true)
    {
        if (!needsKeyContact)
            return () => inputService.GetButton(actionId);
        return () => ignitionMainVehicle.Status != IgnitionStatus.Off && inputService.GetButton(actionId);
    }


    private List<SkinnedMeshRenderer> LoadRenderer()
    {
        List<SkinnedMeshRenderer> result = new List<SkinnedMeshRenderer>();
        foreach (VehicleLightsDescriptor v in descriptors)
        {
            result.Add(v.Vehicle.mainSkinnedMesh);
        }

        return result;
    }

    /// <summary>
    /// Checks only the main vehicle's array. Trailer lamps of that type are still gathered by
    /// AllLightsOfType once the entry is added.
    /// </summary>
    private void CheckAndAdd(LightID lightId, VehicleLight vehicleLight, Light[] lightDescriptor)
    {
        if (lightDescriptor.IsNotNull() && lightDescriptor.Length > 0)
        {
            lights.Add(lightId, vehicleLight);
        }
    }

    #region InputMethods

    /// <summary>
    /// True when any tracked input brakes with a non-hidden brake, or when either brake value
    /// exceeds 0.05. Example: FrontBrake 0.03 and RearBrake 0.06 gives true through the rear brake
    /// alone.
    /// </summary>
    private bool IsBraking()
    {
        return vehicleInputs.Any(input => input.IsBraking() && !input.IsHiddenBrake()) ||
               brakesMainVehicle.FrontBrake > 0.05 || brakesMainVehicle.RearBrake > 0.05;
    }

    #endregion

    /// <summary>
    /// Collects lamps of one type from every descriptor, main vehicle and trailers alike. Ids with
    /// no case here, such as Warning and LightBurst, get an empty list.
    /// </summary>
    private List<Light> AllLightsOfType(LightID lightType)
    {
        List<Light> lightList = new List<Light>();
        foreach (VehicleLightsDescriptor vd in descriptors)
        {
            if (lightType.Equals(LightID.SideLight))
                lightList.AddRange(vd.PositionLights);
            if (lightType.Equals(LightID.DippedBeam))
                lightList.AddRange(vd.BeamLights);
            if (lightType.Equals(LightID.FullBeam))
                lightList.AddRange(vd.FullBeamLights);
            if (lightType.Equals(LightID.FrontFog))
                lightList.AddRange(vd.FrontFogLights);
            if (lightType.Equals(LightID.RearFog))
                lightList.AddRange(vd.RearFogLights);
            if (lightType.Equals(LightID.LeftBlinker))
                lightList.AddRange(vd.LeftBlinkerLights);
            if (lightType.Equals(LightID.RightBlinker))
                lightList.AddRange(vd.RightBlinkerLights);
            if (lightType.Equals(LightID.Brake))
                lightList.AddRange(vd.BrakeLights);
            if (lightType.Equals(LightID.RearGear))
                lightList.AddRange(vd.RearGearLights);
            if (lightType.Equals(LightID.Emergency))
                lightList.AddRange(vd.RearEmergencyLights);
            if (lightType.Equals(LightID.Rotary))
                lightList.AddRange(vd.RotatingLights);
            if (lightType.Equals(LightID.FrontWorkLight))
                lightList.AddRange(vd.FrontWorkLights);
            if (lightType.Equals(LightID.BackWorkLight))
                lightList.AddRange(vd.BackWorkLights);
        }

        return lightList;
    }

    public void Update()
    {
        //this calls lights methods 
        foreach (VehicleLight l in lights.Values)
        {
            l.DoSetMethod(false);
        }
    }


    /// <summary>
    /// Applies both the Light components and the shader state of an existing entry. Unknown ids are
    /// ignored.
    /// </summary>
    private void SetLightsDefaultBehaviour(LightID id)
    {
        if (lights.ContainsKey(id))
        {
            lights[id].SetLights();
            lights[id].SetShader();
        }
    }

    public void SetBlinker(LightID blinker)
    {
        // While the warning lights are on, ordinary blinkers are left to SetWarnings. Emergency
        // still runs through this method.
        if (lights.ContainsKey(LightID.Warning) && lights[LightID.Warning].CurrentStatus &&
            !blinker.Equals(LightID.Emergency))
        {
            return;
        }

        // A blinker that is on starts a coroutine using the main descriptor's blink time and
        // returns without touching the lamps directly.
        if (lights.ContainsKey(blinker) && lights[blinker].CurrentStatus)
        {
            blinkCoroutines.Add(blinker,
                coroutineService.StartCoroutine(this, lights[blinker].Blink(descriptors[0].BlinkTime)));
            return;
        }

        // A blinker that is off has its coroutine stopped, and its lamps and shader are then set
        // to the current status.
        if (blinkCoroutines.ContainsKey(blinker))
        {
            StopBlink(blinker);
        }

        SetLightsDefaultBehaviour(blinker);
    }

    public void SetLightBurst(LightID burst)
    {
        if (lights.ContainsKey(burst))
        {
            lights[burst].Burst();
        }
    }

    /// <summary>
    /// Both blinkers are stopped first so that their coroutines, restarted together, blink in step.
    /// Both blinker entries always exist after InitLights.
    /// </summary>
    public void SetWarnings(LightID warning)
    {
        StopBlink(LightID.LeftBlinker);
        StopBlink(LightID.RightBlinker);
        if (lights.ContainsKey(warning) && lights[warning].CurrentStatus)
        {
            blinkCoroutines.Add(LightID.LeftBlinker, coroutineService.StartCoroutine(this,
                lights[LightID.LeftBlinker].Blink(descriptors[0].BlinkTime)));
            blinkCoroutines.Add(LightID.RightBlinker, coroutineService.StartCoroutine(this,
                lights[LightID.RightBlinker].Blink(descriptors[0].BlinkTime)));
        }
        else
        {
            // With warnings off, each blinker is re-run with true so it returns to its own state.
            lights[LightID.RightBlinker].DoSetMethod(true);
            lights[LightID.LeftBlinker].DoSetMethod(true);
        }
    }

    private void StopBlink(LightID blinker)
    {
        if (!blinkCoroutines.ContainsKey(blinker)) return;
        coroutineService.StopCoroutine(this, blinkCoroutines[blinker]);
        blinkCoroutines.Remove(blinker);
    }

    /// <summary>
    /// Reads the dictionary directly, so an id not added in InitLights (for example Rotary without
    /// rotating lamps) throws KeyNotFoundException.
    /// </summary>
    public bool GetLightStatus(LightID lightID)
    {
        return lights[lightID].CurrentStatus;
    }

    public void SetLightEnabled(LightID lightID, bool IsEnabled)
    {
        lights[lightID].SetEnable(IsEnabled);
    }
    
    private void UnSubscribeInput()
    {
        inputService.UnsubscribeButtonPressed(OnRotaryInputPressed, LightID.Rotary.InputAction);
        inputService.UnsubscribeButtonReleased(OnRotaryInputReleased, LightID.Rotary.InputAction);
        vehicleService.OnCompletedSpawn -= OnSpawn;
    }

    /// <summary>
    /// Subscriptions go first, so no input or spawn callback runs against the collections that
    /// CleanResources nulls.
    /// </summary>
    void OnDestroy()
    {
        UnSubscribeInput();
        CleanResources();
    }

    private void CleanResources()
    {
        descriptors.Clear();
        descriptors = null;
        lights.Clear();
        lights = null;
        vehicleInputs.Clear();
        vehicleInputs = null;

        foreach (LightID key in blinkCoroutines.Keys)
        {
            blinkCoroutines[key].Dispose();
            blinkCoroutines[key] = null;
        }
    }

    public void SubscribeToFlow(IOrchestrator orchestrator)
    {
        orchestrator.SubscribeInitializeInScene(this);
    }

    /// <summary>
    /// If the vehicle service is already ready, setup runs now. Otherwise InitializeLights is
    /// attached to OnServiceReady and detaches itself on its first call.
    /// </summary>
    public void InitializeInScene()
    {
        if (vehicleService.IsServiceReady)
        {
            InitializeLights(null);
        }
        else
        {
            vehicleService.OnServiceReady += InitializeLights;
        }
    }
}
