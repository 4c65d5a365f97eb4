/*
 * Collects module registrations in static lists shared by the whole process: attached settings,
 * global settings, client module names and task manager registrations. The getters return the live
 * lists, not copies, so any caller can read or change them directly.
 */
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Configurator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx
{
  public static class ModuleRegistrationMediator
  {
    private static readonly List<AttachedSettingRegistration> attachedSettingRegistration = new List<AttachedSettingRegistration>();
    private static readonly List<GlobalSettingRegistration> globalSettingRegistration = new List<GlobalSettingRegistration>();
    private static readonly List<string> clientModulesNames = new List<string>();
    private static readonly List<TaskManagerRegistrationBase> taskManagerRegistrations = [];

    public static List<AttachedSettingRegistration> AttachedSettingsRegistration
    {
      get { return attachedSettingRegistration; }
    }

    public static List<GlobalSettingRegistration> GlobalSettingsRegistration
    {
      get { return globalSettingRegistration; }
    }

    internal static List<TaskManagerRegistrationBase> TaskManagerRegistrations
    {
      get { return taskManagerRegistrations; }
    }

    public static List<string> ClientModulesNames
    {
      get { return clientModulesNames; }
    }

    /// <summary>
    /// Duplicate names are skipped using case-sensitive string equality, so registering "A" twice
    /// keeps one entry, while "a" is added separately.
    /// </summary>
    public static void RegisterClientModuleName(string name)
    {
      if (!clientModulesNames.Contains(name))
      {
        clientModulesNames.Add(name);
      }
    }

    public static void RegisterGlobalSetting<TSetting>(string name, Em2sConfiguratorFeatureOptions context) where TSetting : InfluxSettingItem
    {
      RegisterGlobalSetting(name, typeof(TSetting), context);
    }

    static void RegisterGlobalSetting(string name, Type attachedType, Em2sConfiguratorFeatureOptions context)
    {
      // The setting is recorded and its type is also registered with the configurator options;
      // unlike client names, duplicates are not filtered.
      globalSettingRegistration.Add(new GlobalSettingRegistration(name, attachedType));
      context.RegisterObject(attachedType);
    }
  }
}
