// Stand-in for DOTween, the tweening library: delayed calls only, run by ManualUpdate as the engine's frames pass.
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public static class DOVirtual
    {
        /// <summary>
        /// Returns nothing in this stub; DOTween's DelayedCall returns the Tween.
        /// </summary>
        public static void DelayedCall(float delay, TweenCallback callback)
        {
            DOTween.delayedCalls.Add((delay, callback));
        }
    }

    public static class DOTween
    {
        internal static List<(float delay, TweenCallback callback)> delayedCalls =
            new List<(float delay, TweenCallback callback)>();

        // Counts the time down on each delayed call and runs, once, those whose delay has passed.
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            List<(float delay, TweenCallback callback)> calls =
                delayedCalls.Select(call => (call.delay - deltaTime, call.callback)).ToList();
            delayedCalls = calls.Where(call => call.delay > 0).ToList();
            foreach ((float delay, TweenCallback callback) in calls.Where(call => call.delay <= 0))
                callback();
        }
    }
}
