/*
 * Wraps configuration values for synchronisation. SyncedConfigEntry forwards Value to a BepInEx
 * ConfigEntry and exposes that entry as BaseConfig. CustomSyncedValue keeps its value boxed in its
 * base class. ConfigurationManagerAttributes only carries a ReadOnly flag.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace ServerSync;

#pragma warning disable CS0618

[PublicAPI]
internal abstract class OwnConfigEntryBase
{
    public bool SynchronizedConfig = true;
    public object? LocalBaseValue;

    public abstract BepInEx.Configuration.ConfigEntryBase BaseConfig { get; }
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
    public readonly BepInEx.Configuration.ConfigEntry<T> SourceConfig;

    public SyncedConfigEntry(BepInEx.Configuration.ConfigEntry<T> sourceConfig) => SourceConfig = sourceConfig;

    public override BepInEx.Configuration.ConfigEntryBase BaseConfig => SourceConfig;

    public T Value
    {
        get => SourceConfig.Value;
        set => SourceConfig.Value = value;
    }

    public void AssignLocalValue(T value)
    {
        // With no stored local base value the source entry is written directly; otherwise only the
        // stored local copy is replaced.
        if (LocalBaseValue == null)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
    public T Value
    {
        get => (T)BoxedValue;
        set => BoxedValue = value!;
    }

    public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!, int priority = 0) : base(configSync, identifier, typeof(T), priority)
    {
        Value = value;
    }
    
    public void AssignLocalValue(T value)
    {
        // Writes the shared value only when localIsOwner is set; otherwise the value is kept as
        // LocalBaseValue.
        if (localIsOwner)
        {
            Value = value;
        }
        else
        {
            LocalBaseValue = value;
        }
    }
}

internal class ConfigurationManagerAttributes
{
    [UsedImplicitly] public bool? ReadOnly = false;
}
