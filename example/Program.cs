/*
 * Reads commands from standard input until it ends and hands each line's words to Run. Run sets
 * the truck's dynamics, presses or releases buttons, enables lights, moves time on or destroys the
 * controller. After each accepted command it prints the line, the lit Light arrays of the truck
 * and of the trailer, and the Animator's Rotate bool. Unknown or malformed commands are reported
 * and skipped, and a destroy ends the program once its line is printed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Starts the lights controller in the example's host and drives it with the driver's commands, one a line.
public static class Program
{
    public static void Main()
    {
        ExampleHost host = new ExampleHost();
        // Subscribed before Start, so a ready event raised during Start is printed.
        host.Controller.OnReady += () => Console.WriteLine("lights ready");
        host.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Repeated spaces give no empty words; a blank line has none and is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            // A missing word throws IndexOutOfRangeException and a bad number or a word other than
            // on or off throws FormatException, so "switch 9" is a bad command. Any other
            // exception, such as an OverflowException from a too large number, is not caught.
            try
            {
                if (!Run(host, words))
                {
                    Console.WriteLine("unknown command: " + line);
                    continue;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("bad command: " + line);
                continue;
            }

            Console.WriteLine(line + " | truck: " + Lit(host.VehicleFactoryService.MotorVehicleFactory) +
                              " | trailer: " + Lit(host.VehicleFactoryService.TrailerFactories[0]) +
                              " | Rotate: " + host.Animator.GetBool("Rotate"));
            // The status line for destroy is still printed, showing the lights as the destroyed
            // controller left them.
            if (words[0] == "destroy")
                return;
        }
    }

    private static bool Run(ExampleHost host, string[] words)
    {
        // Forms: ignition on|off, switch <action id> on|off, gear <n>, brake <front brake>, enable
        // <LightID name> on|off, wait <seconds>, destroy; extra words are ignored.
        switch (words[0])
        {
            case "ignition":
                host.TruckDynamics.Status = On(words[1]) ? VehicleDynamics.IgnitionStatus.On : VehicleDynamics.IgnitionStatus.Off;
                return true;
            case "switch":
                host.InputService.SetButton(int.Parse(words[1]), On(words[2]));
                return true;
            case "gear":
                host.TruckDynamics.CurrentGear = int.Parse(words[1]);
                return true;
            case "brake":
                // Invariant culture, so "0.06" parses the same in every locale.
                host.TruckDynamics.FrontBrake = float.Parse(words[1], CultureInfo.InvariantCulture);
                return true;
            case "enable":
                // Enum members are public static fields, so the name must match one exactly, case
                // included, as in "enable SideLight off".
                FieldInfo lightId = typeof(VehicleLightsController.LightID).GetField(words[1]);
                if (lightId == null)
                    return false;
                host.Controller.SetLightEnabled((VehicleLightsController.LightID)lightId.GetValue(null), On(words[2]));
                return true;
            case "wait":
                host.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "destroy":
                UnityEngine.Object.Destroy(host.Controller);
                return true;
            default:
                return false;
        }
    }

    private static bool On(string word)
    {
        // Only the exact lowercase words count, so "ON" makes a bad command.
        if (word != "on" && word != "off")
            throw new FormatException();
        return word == "on";
    }

    // The names of the lit Light arrays of a vehicle's lights.
    private static string Lit(VehicleFactory.PrefabFactory factory)
    {
        // A field is listed when any of its Lights is enabled; the result is empty when none is.
        return string.Join(" ", ExampleHost.LightArrays
            .Where(field => ((Light[])field.GetValue(factory.LightsPrefab)).Any(light => light.enabled))
            .Select(field => field.Name));
    }
}
