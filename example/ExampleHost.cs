/*
 * Builds a truck and one trailer as GameObjects. Each has a body mesh that uses the shared
 * LightsMaterial and a lights descriptor with one Light per Light array, and a PrefabFactory hands
 * that descriptor out. The truck also gets an Animator and a beacon listed in a rotating-light
 * container descriptor. Start is called once, after construction and any test setup: it binds the
 * services, injects them into the controller, initialises the scene and raises ready, then spawn
 * complete. Wait then moves time on in 0.1 s frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using TellaDor.Services;
using UnityEngine;
using VehicleDynamics;
using VehicleFactory;
using Zenject;

// Plays the host's part: what Unity loads (a truck with one trailer), Zenject's injection and the engine's frames.
public class ExampleHost
{
    /// <summary>
    /// One frame in seconds; Wait rounds its time to whole frames, so 0.5 s runs 5 frames and 0.04
    /// s runs none.
    /// </summary>
    private const float Frame = 0.1f;

    /// <summary>
    /// The services are handed to the controller only in Start; Program and the tests set their
    /// state directly.
    /// </summary>
    public VehicleService VehicleService = new VehicleService();
    public InputService InputService = new InputService();
    public CoroutineService CoroutineService = new CoroutineService();
    public Orchestrator Orchestrator = new Orchestrator();
    public VehicleFactoryService VehicleFactoryService = new VehicleFactoryService();
    public VehicleDynamicsStandIn TruckDynamics = new VehicleDynamicsStandIn();
    public VehicleDynamicsStandIn TrailerDynamics = new VehicleDynamicsStandIn();
    /// <summary>
    /// Shared by the truck's and the trailer's body meshes, so a shader float set for either
    /// vehicle can be read back here.
    /// </summary>
    public Material LightsMaterial = new Material("Lights");
    public Animator Animator;
    public VehicleLightsController Controller;

    public ExampleHost()
    {
        // Each vehicle has its own factory. The factory service gets these same two objects, so
        // the descriptors it hands out are the ones Program and the tests inspect.
        PrefabFactory truckFactory = new PrefabFactory();
        PrefabFactory trailerFactory = new PrefabFactory();
        VehicleService.MainVehicle = Spawn("Truck", TruckDynamics, truckFactory);
        VehicleService.Trailers = new[] { Spawn("Trailer", TrailerDynamics, trailerFactory) };
        VehicleFactoryService.MotorVehicleFactory = truckFactory;
        VehicleFactoryService.TrailerFactories = new[] { trailerFactory };

        // The beacon is a child of the truck and the only entry in the container list; tests
        // replace or add entries before Start.
        GameObject truck = VehicleService.MainVehicle.gameObject;
        Animator = truck.AddComponent<Animator>();
        GameObject beacon = new GameObject("Beacon");
        beacon.transform.SetParent(truck.transform);
        truck.AddComponent<SelectionRotatingLightContainerDescriptor>().selectionRotatingLightContainers =
            new List<Transform> { beacon.transform };

        // The controller sits on its own GameObject, outside both vehicles, and has no services
        // until Start injects them.
        Controller = new GameObject("Lights controller").AddComponent<VehicleLightsController>();
    }

    public void Start()
    {
        DiContainer container = new DiContainer();
        // Bound by interface type, so each instance is what an [Inject] field or parameter of that
        // type receives.
        container.BindInstance<IVehicleFactoryService>(VehicleFactoryService);
        container.BindInstance<ICoroutineService>(CoroutineService);
        container.BindInstance<IVehicleService>(VehicleService);
        container.BindInstance<IInputService>(InputService);
        container.BindInstance<IOrchestrator>(Orchestrator);
        container.Inject(Controller);
        // Runs after injection, so anything subscribed to the orchestrator while injecting is
        // initialised here.
        Orchestrator.InitializeScene();
        VehicleService.SetReady();
        VehicleService.CompleteSpawn();
    }

    // Plays the engine's frames: Update on the controller while it lives, then the coroutines and the tweens.
    public void Wait(float seconds)
    {
        for (int frame = 0; frame < Math.Round(seconds / Frame); frame++)
        {
            // The implicit bool is false once Object.Destroy has marked the controller, so it gets
            // no more Update calls while coroutines and delayed calls still run.
            if (Controller)
                Controller.Update();
            CoroutineService.Update(Frame);
            // Both delta times are one frame, so a 0.2 s delayed call runs on the second frame.
            DOTween.ManualUpdate(Frame, Frame);
        }
    }

    /// <summary>
    /// The lights descriptor is left outside the vehicle; the tests check that Start hangs it under
    /// it.
    /// </summary>
    private SpawnedVehicle Spawn(string id, VehicleDynamicsStandIn dynamics, PrefabFactory factory)
    {
        SpawnedVehicle vehicle = new GameObject(id).AddComponent<SpawnedVehicle>();
        vehicle.Id = id;
        vehicle.Dynamics = dynamics;
        GameObject body = new GameObject(id + " body");
        body.transform.SetParent(vehicle.transform);
        SkinnedMeshRenderer mesh = body.AddComponent<SkinnedMeshRenderer>();
        // The lights material comes first and is the only one whose name matches the descriptor's
        // materialNames.
        mesh.sharedMaterials = new[] { LightsMaterial, new Material("Paint") };
        body.AddComponent<VehicleMeshDescriptor>().mainSkinnedMesh = mesh;

        VehicleLightsDescriptor lights = new GameObject(id + " lights").AddComponent<VehicleLightsDescriptor>();
        lights.materialNames = new[] { "Lights" };
        // Every Light[] field gets one Light on a child named after the field, so index 0 is valid
        // in all of them.
        foreach (FieldInfo field in LightArrays)
        {
            GameObject light = new GameObject(field.Name);
            light.transform.SetParent(lights.transform);
            field.SetValue(lights, new[] { light.AddComponent<Light>() });
        }

        // Set on the factory rather than returned; the caller passes the same factory on to the
        // factory service.
        factory.LightsPrefab = lights;
        return vehicle;
    }

    // The descriptor's Light arrays, in the order they are declared.
    public static readonly FieldInfo[] LightArrays = typeof(VehicleLightsDescriptor).GetFields()
        .Where(field => field.FieldType == typeof(Light[])).ToArray();
}
