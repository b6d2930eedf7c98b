using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Json;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings
{
    public static class ClientSettingsAppSettingsExtensions
    {
        /// <summary>
        /// The client settings under the key "clientSettings" ({"content": "...", "enabled": ...});
        /// unset they are the default settings, not pushed.
        /// </summary>
        public static ClientSettings GetClientSettings(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<ClientSettings>("clientSettings")
                   ?? new ClientSettings(JsonConvert.SerializeObject(ClientSettingsDto.CreateDefault(), JsonSettings.Default), false);
        }
    }
}
