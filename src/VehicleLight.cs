/*
 * Switches one light function of a vehicle: a set of Light components together with a shader float
 * on some skinned meshes' materials. DoSetMethod evaluates the on condition, gated by the enable
 * flag, stores it in CurrentStatus and passes the ID to the set method on a change or when forced.
 * SetLights and SetShader apply CurrentStatus. Blink and Burst switch both directly without
 * changing CurrentStatus, so the next SetLights or SetShader call returns them to it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class VehicleLight
{
    private const float BurstTime = 0.2f;

    private VehicleLightsController.LightID id;
    private string shaderProperty;
    private List<SkinnedMeshRenderer> renderers;
    private Func<bool> turnOnCondition;
    private Action<VehicleLightsController.LightID> setMethod;
    private List<Light> lights;
    /// <summary>
    /// Starts true, so the condition alone decides until SetEnable(false).
    /// </summary>
    private bool isEnabled = true;

    public VehicleLight(VehicleLightsController.LightID id, string shaderProperty, List<SkinnedMeshRenderer> renderers,
        Func<bool> turnOnCondition, Action<VehicleLightsController.LightID> setMethod, List<Light> lights)
    {
        this.id = id;
        this.shaderProperty = shaderProperty;
        this.renderers = renderers;
        this.turnOnCondition = turnOnCondition;
        this.setMethod = setMethod;
        this.lights = lights;
    }

    public bool CurrentStatus { get; private set; }

    // Calls the set method when the status changes, or when forced.
    public void DoSetMethod(bool force)
    {
        bool status = isEnabled && turnOnCondition();
        if (status == CurrentStatus && !force)
            return;
        CurrentStatus = status;
        setMethod(id);
    }

    public void SetLights()
    {
        SetLights(CurrentStatus);
    }

    public void SetShader()
    {
        SetShader(CurrentStatus);
    }

    // Switches the lights on, off, on... waiting blinkTime seconds after each step, until stopped.
    public IEnumerator<float> Blink(float blinkTime)
    {
        bool on = true;
        while (true)
        {
            Switch(on);
            yield return blinkTime;
            on = !on;
        }
    }

    // The headlight flash: on at once, back to the current status after BurstTime.
    public void Burst()
    {
        Switch(true);
        // Restores CurrentStatus as it is when the call fires, and only while DOTween is updated.
        DOVirtual.DelayedCall(BurstTime, () => Switch(CurrentStatus));
    }

    public void SetEnable(bool isEnabled)
    {
        this.isEnabled = isEnabled;
    }

    private void Switch(bool on)
    {
        SetLights(on);
        SetShader(on);
    }

    private void SetLights(bool on)
    {
        foreach (Light light in lights)
            light.enabled = on;
    }

    private void SetShader(bool on)
    {
        foreach (SkinnedMeshRenderer renderer in renderers)
        foreach (Material material in renderer.sharedMaterials)
            material.SetFloat(shaderProperty, on ? 1 : 0);
    }
}
