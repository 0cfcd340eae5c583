// Stand-in for the Jot package (state tracking): stores the tracked properties of an object in a JSON
// file per id, each time a persist trigger fires and when the program exits, and restores them on Apply.
// Only the members that Datasuite calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Jot
{
    public enum NamingScheme
    {
        KeyOnly,
        TypeNameAndKey
    }

    public class StateTracker
    {
        public string StoreFolder { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jot");

        public TrackingConfiguration<T> Configure<T>(T target) => new TrackingConfiguration<T>(this, target);
    }

    public class TrackingConfiguration<T>
    {
        private readonly StateTracker _tracker;
        private readonly T _target;
        private readonly List<PropertyInfo> _properties = new List<PropertyInfo>();
        private string _key;

        internal TrackingConfiguration(StateTracker tracker, T target)
        {
            _tracker = tracker;
            _target = target;
            _key = target.GetType().Name;
            // As in the package, every tracked object is stored once more when the program exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Persist();
        }

        public TrackingConfiguration<T> IdentifyAs(string id, NamingScheme namingScheme = NamingScheme.TypeNameAndKey)
        {
            _key = namingScheme == NamingScheme.KeyOnly ? id : _target.GetType().Name + "_" + id;
            return this;
        }

        public TrackingConfiguration<T> AddProperties(params Expression<Func<T, object>>[] properties) => AddProperties<T>(properties);

        public TrackingConfiguration<T> AddProperties<TTarget>(params Expression<Func<TTarget, object>>[] properties)
        {
            foreach (var property in properties)
            {
                var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
                _properties.Add((PropertyInfo)((MemberExpression)body).Member);
            }
            return this;
        }

        /// <summary>Stores the properties each time the target raises the named event.</summary>
        public TrackingConfiguration<T> RegisterPersistTrigger(string eventName)
        {
            var eventInfo = _target.GetType().GetEvent(eventName);
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var persist = Expression.Call(Expression.Constant(this), typeof(TrackingConfiguration<T>).GetMethod(nameof(Persist)));
            eventInfo.AddEventHandler(_target, Expression.Lambda(eventInfo.EventHandlerType, persist, parameters).Compile());
            return this;
        }

        /// <summary>Restores the stored values into the target.</summary>
        public TrackingConfiguration<T> Apply()
        {
            if (!File.Exists(FilePath)) return this;
            var stored = JObject.Parse(File.ReadAllText(FilePath));
            foreach (var property in _properties)
            {
                if (stored.TryGetValue(property.Name, out var value))
                {
                    property.SetValue(_target, value.ToObject(property.PropertyType));
                }
            }
            return this;
        }

        public void Persist()
        {
            var stored = new JObject();
            foreach (var property in _properties)
            {
                var value = property.GetValue(_target);
                stored[property.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            Directory.CreateDirectory(_tracker.StoreFolder);
            File.WriteAllText(FilePath, stored.ToString());
        }

        private string FilePath => Path.Combine(_tracker.StoreFolder, _key + ".json");
    }
}
