/*
 * Attaches custom Newtonsoft.Json converters to specific model types when their serialization
 * contracts are built. CreateContract lets the base resolver build the contract, then picks a
 * converter by exact type match, with several pairs of related types sharing one converter. Only
 * the notification converter receives the injected LazyCache cache. Any other type keeps whatever
 * converter the base contract already carried.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using Api_DisplayField = Gallerel.WebApiCore.Models.JsonConverterOutput.Api_DisplayField;
using Api_MonitorView = Gallerel.WebAPICore.Models.JsonConverterOutput.Api_MonitorView;
using DistributedNotification = Gallerel.Libraries.Model.Log.DistributedNotification;
using MonitorEvent = Gallerel.Libraries.Model.Log.MonitorEvent;
using MonitorSearchResultEvent = Gallerel.Libraries.Model.Api.v4.MonitorSearchResult.MonitorSearchResultEvent;
using NotificationSearchResultDistributedNotification = Gallerel.Libraries.Model.Api.v4.NotificationSearchResult.NotificationSearchResultDistributedNotification;
using Permission = Gallerel.Libraries.Model.Config.Permission;
using Settings = Gallerel.Libraries.Model.Api.v5.Settings;

namespace Gallerel.WebApiCore.ContractResolvers
{
    internal class WebApiContractResolver : DefaultContractResolver
	{
		/// <summary>
		/// Used only by the notification converter; each contract built for those types gets a new
		/// converter instance holding this cache.
		/// </summary>
		private readonly LazyCache.IAppCache _cache;

		public WebApiContractResolver(LazyCache.IAppCache cache)
		{
			_cache = cache;
			// With no naming strategy, property names are not recased (for example to camelCase).
			NamingStrategy = null;
		}

		protected override Newtonsoft.Json.Serialization.JsonContract CreateContract(Type objectType)
		{
			// Matching uses type equality, so a subclass of a listed type gets no converter here.
			// List<Permission> is matched on its own, apart from Permission.
			JsonContract contract = base.CreateContract(objectType);

			/* Converters */
            contract.Converter = objectType switch
            {
                Type t when
                            t == typeof(NotificationSearchResultDistributedNotification)
                            || t == typeof(DistributedNotification) =>
                            new Gallerel.WebApiCore.JsonConverters.DistributedNotificationSimpleJsonConverter(_cache),

                Type t when
                            t == typeof(Api_DisplayField) =>
                            new Gallerel.WebApiCore.JsonConverters.LogView_Field_JsonConverter(),

                Type t when
                            t == typeof(MonitorSearchResultEvent)
                            || t == typeof(MonitorEvent) =>
                            new Gallerel.WebApiCore.JsonConverters.MonitorEventSimpleJsonConverter(),

                Type t when
                            t == typeof(Api_MonitorView) =>
                            new Gallerel.WebApiCore.JsonConverters.MonitorView_JsonConverter(),

                Type t when
                            t == typeof(Permission)
                            || t == typeof(List<Permission>) =>
                            new Gallerel.WebApiCore.JsonConverters.Permission_JsonConverter(),

                Type t when
                            t == typeof(Settings) =>
                            new Gallerel.WebApiCore.JsonConverters.SettingsJsonConverter(),

                // Mimic current default contract resolver behaviour.
                _ => contract.Converter
            };

            return contract;
		}
	}
}
