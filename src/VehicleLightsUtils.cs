using System;
using UnityEngine;

public static class VehicleLightsUtils
{
    // On a motorcycle, hangs the lights' handlebar elements under the handlebar so that they turn with it.
    public static void PositionHandlebarLights(Func<HandlebarDescriptor> getHandlebar,
        Func<HandlebarElementsDescriptor> getHandlebarElements)
    {
        HandlebarDescriptor handlebar = getHandlebar();
        HandlebarElementsDescriptor handlebarElements = getHandlebarElements();
        // A missing or destroyed handlebar or elements descriptor leaves every element where it
        // is.
        if (handlebar.IsNull() || handlebarElements.IsNull())
            return;

        foreach (Transform element in handlebarElements.handlebarElements)
            element.SetParent(handlebar.transform);
    }
}
