// Stand-in for ServerSync (config sync library a mod compiles in): the two types its custom synced values build on.
using System;
using System.Collections.Generic;

namespace ServerSync
{
    internal class ConfigSync
    {
        public readonly string Name;
        public bool IsSourceOfTruth { get; set; } = true;
        internal readonly List<CustomSyncedValueBase> CustomValues = new List<CustomSyncedValueBase>();
        public ConfigSync(string name) => Name = name;
    }

    internal abstract class CustomSyncedValueBase
    {
        public object LocalBaseValue;
        public readonly string Identifier;
        public readonly Type Type;
        public readonly int Priority;
        public event Action ValueChanged;
        protected readonly ConfigSync configSync;
        protected bool localIsOwner => configSync == null || configSync.IsSourceOfTruth;

        object _boxed;
        public object BoxedValue
        {
            get => _boxed;
            set { _boxed = value; ValueChanged?.Invoke(); }
        }

        protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type, int priority)
        {
            this.configSync = configSync; Identifier = identifier; Type = type; Priority = priority;
            // Added with no check here; the real library throws when the identifier is already in
            // use or reserved.
            configSync?.CustomValues.Add(this);
        }
    }
}
