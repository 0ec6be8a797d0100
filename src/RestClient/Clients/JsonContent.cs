/*
 * Holds the shared Newtonsoft.Json settings and an HTTP body type that serializes any object with
 * them into UTF-8 application/json text.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
namespace BralaVik.RestClient.Clients
{
    public static class JsonSettings
    {
        /// <summary>
        /// Null properties are omitted, enums are written by name (a value Red becomes "Red", not
        /// 0), and date strings parse as DateTimeOffset so their offset survives a round trip.
        /// </summary>
        public static readonly JsonSerializerSettings Default = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };

    }


    public class JsonContent : StringContent
    {
        public JsonContent(object value)
            : base(JsonConvert.SerializeObject(value, JsonSettings.Default), Encoding.UTF8, "application/json")
        { }
    }
}
