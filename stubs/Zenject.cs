// Stand-in for Zenject, the dependency injection that hands the simulator's services to the scripts:
// the [Inject] attribute, IInitializable and a small DiContainer that injects bound instances.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
    }

    public interface IInitializable
    {
        void Initialize();
    }

    public class DiContainer
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void BindInstance<T>(T instance)
        {
            instances[typeof(T)] = instance;
        }

        // Sets the object's [Inject] fields, then calls its [Inject] methods, with the bound instances.
        public void Inject(object injectable)
        {
            Type type = injectable.GetType();
            foreach (FieldInfo field in type.GetFields(Members).Where(f => f.IsDefined(typeof(InjectAttribute))))
                field.SetValue(injectable, instances[field.FieldType]);
            foreach (MethodInfo method in type.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))))
                method.Invoke(injectable, method.GetParameters().Select(p => instances[p.ParameterType]).ToArray());
        }
    }
}
