// Stand-in for the simulator's services (TellaDor.Services): the interfaces the lights controller calls,
// and small working services that the example's host drives by hand.
using System;
using System.Collections.Generic;
using System.Linq;
using VehicleFactory;

namespace TellaDor.Services
{
    public interface IService
    {
        bool IsServiceReady { get; }
        event Action<IService> OnServiceReady;
    }

    public interface IVehicleService : IService
    {
        SpawnedVehicle MainVehicle { get; }
        SpawnedVehicle[] Trailers { get; }
        event Action OnCompletedSpawn;
    }

    public interface IInputService
    {
        void SubscribeButtonPressed(Action<InputEventData> callback, int actionId);
        void SubscribeButtonReleased(Action<InputEventData> callback, int actionId);
        void UnsubscribeButtonPressed(Action<InputEventData> callback, int actionId);
        void UnsubscribeButtonReleased(Action<InputEventData> callback, int actionId);
        bool GetButton(int actionId);
    }

    public class InputEventData
    {
    }

    public interface ICoroutineService
    {
        IEnumerator<float> StartCoroutine(object owner, IEnumerator<float> routine);
        void StopCoroutine(object owner, IEnumerator<float> routine);
    }

    public interface IInitializeInScene
    {
        void InitializeInScene();
    }

    public interface IOrchestrator
    {
        void SubscribeInitializeInScene(IInitializeInScene subscriber);
    }

    public class VehicleService : IVehicleService
    {
        public bool IsServiceReady { get; private set; }
        public SpawnedVehicle MainVehicle { get; set; }
        public SpawnedVehicle[] Trailers { get; set; }
        public event Action<IService> OnServiceReady;
        public event Action OnCompletedSpawn;

        public void SetReady()
        {
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        public void CompleteSpawn()
        {
            OnCompletedSpawn?.Invoke();
        }
    }

    // Plays the input device: SetButton holds a button down or lets it go.
    public class InputService : IInputService
    {
        private HashSet<int> held = new HashSet<int>();
        private List<(int actionId, bool pressed, Action<InputEventData> callback)> subscribers =
            new List<(int actionId, bool pressed, Action<InputEventData> callback)>();

        public void SubscribeButtonPressed(Action<InputEventData> callback, int actionId)
        {
            subscribers.Add((actionId, true, callback));
        }

        public void SubscribeButtonReleased(Action<InputEventData> callback, int actionId)
        {
            subscribers.Add((actionId, false, callback));
        }

        public void UnsubscribeButtonPressed(Action<InputEventData> callback, int actionId)
        {
            subscribers.Remove((actionId, true, callback));
        }

        public void UnsubscribeButtonReleased(Action<InputEventData> callback, int actionId)
        {
            subscribers.Remove((actionId, false, callback));
        }

        public bool GetButton(int actionId)
        {
            return held.Contains(actionId);
        }

        public void SetButton(int actionId, bool down)
        {
            if (down ? !held.Add(actionId) : !held.Remove(actionId))
                return;
            foreach (var subscriber in subscribers.Where(s => s.actionId == actionId && s.pressed == down).ToList())
                subscriber.callback(new InputEventData());
        }
    }

    // Runs coroutines that yield the seconds to wait; Update plays one frame.
    public class CoroutineService : ICoroutineService
    {
        // Float frame times do not add up exactly: a wait this close to its end counts as passed.
        private const float Tolerance = 0.0001f;

        private List<(object owner, IEnumerator<float> routine, float wait)> running =
            new List<(object owner, IEnumerator<float> routine, float wait)>();

        public IEnumerator<float> StartCoroutine(object owner, IEnumerator<float> routine)
        {
            if (routine.MoveNext())
                running.Add((owner, routine, routine.Current));
            return routine;
        }

        public void StopCoroutine(object owner, IEnumerator<float> routine)
        {
            running.RemoveAll(r => r.owner == owner && r.routine == routine);
        }

        public void Update(float deltaTime)
        {
            foreach (var coroutine in running.ToList())
            {
                running.Remove(coroutine);
                float wait = coroutine.wait - deltaTime;
                if (wait > Tolerance)
                    running.Add((coroutine.owner, coroutine.routine, wait));
                else if (coroutine.routine.MoveNext())
                    running.Add((coroutine.owner, coroutine.routine, coroutine.routine.Current));
            }
        }
    }

    public class Orchestrator : IOrchestrator
    {
        private List<IInitializeInScene> subscribers = new List<IInitializeInScene>();

        public void SubscribeInitializeInScene(IInitializeInScene subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void InitializeScene()
        {
            subscribers.ForEach(subscriber => subscriber.InitializeInScene());
        }
    }
}
