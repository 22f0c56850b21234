/*
 * Checks what the lights controller does to the Light components, the shared material, the
 * Animator and the transform tree. Each test works through a fresh example host with a truck and a
 * trailer. It sets up what it needs, calls Start once, then presses or releases action ids,
 * changes the truck's or the trailer's dynamics and moves time on in 0.1 s frames before
 * asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VehicleDynamics;
using Xunit;
using LightID = VehicleLightsController.LightID;

// One class: DOTween's stand-in is static, as DOTween is, and xunit runs classes in parallel.
public class VehicleLightsTests
{
    /// <summary>
    /// xunit makes a new instance per test, so each test builds its own host.
    /// </summary>
    private ExampleHost host = new ExampleHost();

    /// <summary>
    /// The descriptors built by the host's Spawn, read through the factory service.
    /// </summary>
    private VehicleLightsDescriptor Truck => host.VehicleFactoryService.MotorVehicleFactory.LightsPrefab;
    private VehicleLightsDescriptor Trailer => host.VehicleFactoryService.TrailerFactories[0].LightsPrefab;

    /// <summary>
    /// Reached through the Animator because both components sit on the truck's GameObject.
    /// </summary>
    private List<Transform> Containers => host.Animator
        .GetComponent<SelectionRotatingLightContainerDescriptor>().selectionRotatingLightContainers;

    // Starts with the ignition on, past the flash that the start sets off.
    private void StartWithIgnition()
    {
        host.TruckDynamics.Status = IgnitionStatus.On;
        host.Start();
        // Five frames, more than the 0.2 s BurstTime.
        host.Wait(0.5f);
    }

    private void Press(int actionId, bool down = true)
    {
        host.InputService.SetButton(actionId, down);
    }

    /// <summary>
    /// Runs with the vehicle service ready before Start, so SetReady is raised twice, and without.
    /// Either way OnReady fires exactly once and each descriptor ends up under its vehicle.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartHangsTheLightsUnderTheVehiclesAndIsReadyOnce(bool serviceReadyBefore)
    {
        int ready = 0;
        host.Controller.OnReady += () => ready++;
        if (serviceReadyBefore)
            host.VehicleService.SetReady();
        host.Start();
        Assert.True(host.Controller.IsReady);
        Assert.Equal(1, ready);
        Assert.Same(host.VehicleService.MainVehicle.transform, Truck.transform.parent);
        Assert.Same(host.VehicleService.Trailers[0].transform, Trailer.transform.parent);
    }

    /// <summary>
    /// Action 9 is held from the start, but DippedBeam stays off until the ignition turns on. One
    /// frame later both vehicles' beam lights and the material's _Dips float are on.
    /// </summary>
    [Fact]
    public void ASwitchedLightComesOnWithTheIgnitionOnly()
    {
        host.Start();
        Press(9);
        host.Wait(0.5f);
        Assert.False(host.Controller.GetLightStatus(LightID.DippedBeam));
        Assert.False(Truck.beamLights[0].enabled);
        host.TruckDynamics.Status = IgnitionStatus.On;
        host.Wait(0.1f);
        Assert.True(host.Controller.GetLightStatus(LightID.DippedBeam));
        Assert.True(Truck.beamLights[0].enabled && Trailer.beamLights[0].enabled);
        Assert.Equal(1, host.LightsMaterial.GetFloat("_Dips"));
    }

    /// <summary>
    /// A front brake of 0.06 lights both vehicles' brake lights. Without it, the trailer's
    /// IsBraking still gives Brake, and the hidden brake turns the lights off.
    /// </summary>
    [Fact]
    public void BrakeLightsFollowTheBrakesAndTheTrailersInputButNotTheHiddenBrake()
    {
        host.Start();
        host.TruckDynamics.FrontBrake = 0.06f;
        host.Wait(0.1f);
        Assert.True(Truck.brakeLights[0].enabled && Trailer.brakeLights[0].enabled);
        host.TruckDynamics.FrontBrake = 0;
        host.TrailerDynamics.Braking = true;
        host.Wait(0.1f);
        Assert.True(host.Controller.GetLightStatus(LightID.Brake));
        host.TrailerDynamics.HiddenBrake = true;
        host.Wait(0.1f);
        Assert.False(Truck.brakeLights[0].enabled);
    }

    /// <summary>
    /// Gear -1 turns the reverse lights on and gear 1 off, each one frame later.
    /// </summary>
    [Fact]
    public void ReverseLightsFollowTheReverseGear()
    {
        host.Start();
        host.TruckDynamics.CurrentGear = -1;
        host.Wait(0.1f);
        Assert.True(Truck.rearGearLights[0].enabled);
        host.TruckDynamics.CurrentGear = 1;
        host.Wait(0.1f);
        Assert.False(Truck.rearGearLights[0].enabled);
    }

    /// <summary>
    /// With blinkTime 0.3, the left blinker is on after one frame, off three frames later and on
    /// again after three more, also on the trailer. It is off five frames after release.
    /// </summary>
    [Fact]
    public void ABlinkerBlinksAtTheBlinkTimeUntilReleased()
    {
        Truck.blinkTime = 0.3f;
        StartWithIgnition();
        Press(11);
        host.Wait(0.1f);
        Assert.True(Truck.leftBlinkerLights[0].enabled);
        host.Wait(0.3f);
        Assert.False(Truck.leftBlinkerLights[0].enabled);
        host.Wait(0.3f);
        Assert.True(Trailer.leftBlinkerLights[0].enabled);
        Press(11, false);
        host.Wait(0.5f);
        Assert.False(Truck.leftBlinkerLights[0].enabled);
    }

    /// <summary>
    /// Action 11 pressed during the warning (7) does not take the blinkers over. Once 7 is
    /// released, the left blinker goes on blinking and the right one stays off.
    /// </summary>
    [Fact]
    public void TheWarningBlinksBothBlinkersAndHandsASwitchedBlinkerBackWhenItEnds()
    {
        StartWithIgnition();
        Press(7);
        host.Wait(0.1f);
        Assert.True(Truck.leftBlinkerLights[0].enabled && Truck.rightBlinkerLights[0].enabled);
        Press(11);
        host.Wait(0.5f);
        Assert.False(Truck.leftBlinkerLights[0].enabled || Truck.rightBlinkerLights[0].enabled);
        Press(7, false);
        host.Wait(0.1f);
        Assert.True(Truck.leftBlinkerLights[0].enabled);
        Assert.False(Truck.rightBlinkerLights[0].enabled);
        host.Wait(0.5f);
        Assert.False(Truck.leftBlinkerLights[0].enabled);
    }

    /// <summary>
    /// Action 247 is pressed while the warning is held: the rear emergency lights are on after one
    /// frame and off five frames later.
    /// </summary>
    [Fact]
    public void EmergencyLightsBlinkDuringTheWarning()
    {
        StartWithIgnition();
        Press(7);
        host.Wait(0.1f);
        Press(247);
        host.Wait(0.1f);
        Assert.True(Truck.rearEmergencyLights[0].enabled);
        host.Wait(0.5f);
        Assert.False(Truck.rearEmergencyLights[0].enabled);
    }

    /// <summary>
    /// Action 267 lights both vehicles' full beam one frame later; three frames on, past the 0.2 s
    /// BurstTime, it is off again.
    /// </summary>
    [Fact]
    public void TheHeadlightFlashLightsTheFullBeamForAMoment()
    {
        StartWithIgnition();
        Assert.False(Truck.fullBeamLights[0].enabled);
        Press(267);
        host.Wait(0.1f);
        Assert.True(Truck.fullBeamLights[0].enabled && Trailer.fullBeamLights[0].enabled);
        host.Wait(0.3f);
        Assert.False(Truck.fullBeamLights[0].enabled);
    }

    /// <summary>
    /// Action 248 sets Rotate on press and clears it on release. With 248 held and the rotating
    /// light off, CompleteSpawn clears Rotate again.
    /// </summary>
    [Fact]
    public void TheBeaconHangsInItsContainerAndRotatesWithItsSwitchAndOnSpawnWithItsLight()
    {
        host.Start();
        Transform beacon = Containers[0];
        Assert.Same(beacon, Truck.rotatingLights[0].transform.parent);
        Press(248);
        Assert.True(host.Animator.GetBool("Rotate"));
        Press(248, false);
        Assert.False(host.Animator.GetBool("Rotate"));
        Press(248);
        host.Wait(0.1f);
        host.VehicleService.CompleteSpawn();
        Assert.False(host.Animator.GetBool("Rotate"));
    }

    /// <summary>
    /// A null first entry and a list of two are both warned about, and the rotating light stays
    /// directly under the lights descriptor.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AMissingOrMiscountedBeaconContainerIsWarnedAbout(bool missing)
    {
        if (missing)
            Containers[0] = null;
        else
            Containers.Add(new GameObject("Second beacon").transform);
        // The stub's Debug.LogWarning writes to Console, so the output is captured before Start.
        StringWriter console = new StringWriter();
        Console.SetOut(console);
        host.Start();
        Assert.Same(Truck.transform, Truck.rotatingLights[0].transform.parent);
        Assert.Contains("Warning", console.ToString());
    }

    /// <summary>
    /// The handlebar only has to be somewhere under the main vehicle, and the elements descriptor
    /// on the lights' GameObject.
    /// </summary>
    [Fact]
    public void HandlebarElementsHangUnderTheHandlebar()
    {
        HandlebarDescriptor handlebar = new GameObject("Handlebar").AddComponent<HandlebarDescriptor>();
        handlebar.transform.SetParent(host.VehicleService.MainVehicle.transform);
        Transform element = new GameObject("Headlight").transform;
        Truck.gameObject.AddComponent<HandlebarElementsDescriptor>().handlebarElements = new[] { element };
        host.Start();
        Assert.Same(handlebar.transform, element.parent);
    }

    /// <summary>
    /// With action 8 held and the ignition on, SideLight stays off while disabled and is on one
    /// frame after it is enabled again.
    /// </summary>
    [Fact]
    public void ADisabledLightStaysOffUntilEnabled()
    {
        StartWithIgnition();
        Press(8);
        host.Controller.SetLightEnabled(LightID.SideLight, false);
        host.Wait(0.1f);
        Assert.False(host.Controller.GetLightStatus(LightID.SideLight) || Truck.positionLights[0].enabled);
        host.Controller.SetLightEnabled(LightID.SideLight, true);
        host.Wait(0.1f);
        Assert.True(host.Controller.GetLightStatus(LightID.SideLight) && Truck.positionLights[0].enabled);
    }

    /// <summary>
    /// "Lights" and "Lights (Instance)" count and "Paint" does not; the material listed twice
    /// appears once, in first-seen order.
    /// </summary>
    [Fact]
    public void LightsMaterialListsTheNamedMaterialsOnce()
    {
        Material instance = new Material("Lights (Instance)");
        host.VehicleService.MainVehicle.GetComponentInVehicle<VehicleMeshDescriptor>().mainSkinnedMesh
            .sharedMaterials = new[] { host.LightsMaterial, new Material("Paint"), instance, host.LightsMaterial };
        host.Start();
        Assert.Equal(new[] { host.LightsMaterial, instance }, Truck.LightsMaterial);
    }

    /// <summary>
    /// After Destroy, action 248 no longer sets Rotate, and the left blinker keeps the state the
    /// last blink left, on.
    /// </summary>
    [Fact]
    public void DestroyStopsTheBeaconInputAndTheBlinking()
    {
        StartWithIgnition();
        Press(11);
        host.Wait(0.1f);
        UnityEngine.Object.Destroy(host.Controller);
        Press(248);
        Assert.False(host.Animator.GetBool("Rotate"));
        host.Wait(0.5f);
        Assert.True(Truck.leftBlinkerLights[0].enabled);
    }
}
