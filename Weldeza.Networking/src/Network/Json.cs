using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Weldeza.Networking.Models;
using Weldeza.Shared.Models.Calendar;
using Weldeza.Shared.Models.Networking;
using Weldeza.Shared.Models.Networking.TimeEntriesSharing;

namespace Weldeza.Networking.Network
{
    /// <summary>
    /// The API's JSON: snake_case names, enums as snake_case strings, the shared value types
    /// (formats, hot keys, periods, week days, email) as their text form.
    /// </summary>
    internal static class Json
    {
        /// <summary>
        /// Every interface the models expose must map here. InterfaceConverter handles only these
        /// keys, and Newtonsoft cannot create an interface on its own, so reading an unmapped one
        /// throws.
        /// </summary>
        private static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>
        {
            [typeof(INetworkingClient)] = typeof(Client),
            [typeof(INetworkingProject)] = typeof(Project),
            [typeof(INetworkingTag)] = typeof(Tag),
            [typeof(INetworkingTask)] = typeof(Task),
            [typeof(INetworkingTimeEntry)] = typeof(TimeEntry),
            [typeof(INetworkingSharedTimeEntryInvitee)] = typeof(SharedTimeEntryInvitee),
            [typeof(INetworkingOrganization)] = typeof(Organization),
            [typeof(INetworkingWorkspace)] = typeof(Workspace),
            [typeof(INetworkingFavorite)] = typeof(Favorite),
            [typeof(INetworkingSharedTimeEntryInvitation)] = typeof(SharedTimeEntryInvitation),
            [typeof(INetworkingSharedTimeEntry)] = typeof(SharedTimeEntry),
            [typeof(INetworkingGoal)] = typeof(Goal),
            [typeof(INetworkingUser)] = typeof(User),
            [typeof(INetworkingPreferences)] = typeof(Preferences),
            [typeof(INetworkingProjectPin)] = typeof(ProjectPin),
            [typeof(INetworkingUserAccount)] = typeof(UserAccount),
            [typeof(INetworkingUserGroup)] = typeof(UserGroup),
            [typeof(INetworkingUserGroupUser)] = typeof(UserGroupUser),
            [typeof(IExternalCalendarIntegration)] = typeof(Weldeza.Networking.Models.ExternalCalendarIntegration),
            [typeof(IExternalCalendar)] = typeof(Weldeza.Networking.Models.ExternalCalendar),
            [typeof(IExternalCalendarsPage)] = typeof(ExternalCalendarsPage),
            [typeof(IExternalCalendarEvent)] = typeof(Weldeza.Networking.Models.ExternalCalendarEvent),
            [typeof(IExternalCalendarEventsPage)] = typeof(ExternalCalendarEventsPage),
            [typeof(IFetchedCalendars)] = typeof(FetchedCalendarsCount),
            [typeof(IFetchedEvents)] = typeof(FetchedEventsCount),
        };

        /// <summary>
        /// Ignoring nulls also applies on write: null properties are left out of outgoing JSON, so
        /// Serialize never sends an explicit null. DateParseHandling.DateTimeOffset keeps the
        /// offset of dates parsed into JTokens.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            Converters = { new StringEnumConverter(new SnakeCaseNamingStrategy()), new TextValueConverter(), new InterfaceConverter() },
            DateParseHandling = DateParseHandling.DateTimeOffset,
            // A null in the JSON leaves the property's default (an empty permission list, say).
            NullValueHandling = NullValueHandling.Ignore,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
        };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        public static string Serialize(object value) => JsonConvert.SerializeObject(value, Settings);

        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        /// <summary>
        /// A null value becomes a JSON null token, never a null reference.
        /// </summary>
        public static JToken ToToken(object value) => value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer);

        /// <summary>
        /// A missing token or a JSON null gives default(T): null for classes, and zero or false for
        /// value types.
        /// </summary>
        public static T As<T>(this JToken token) => token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(Serializer);

        /// <summary>
        /// Reads the interfaces of the shared models as this project's classes.
        /// </summary>
        private sealed class InterfaceConverter : JsonConverter
        {
            /// <summary>
            /// Writing uses the runtime class of each value, so WriteJson is never reached.
            /// </summary>
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => concreteTypes.ContainsKey(objectType);

            /// <summary>
            /// The target is a concrete class, not a key of concreteTypes, so this converter is not
            /// entered again for the same object.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => reader.TokenType == JsonToken.Null ? null : serializer.Deserialize(reader, concreteTypes[objectType]);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                => throw new NotSupportedException();
        }

        /// <summary>
        /// Value types of Weldeza.Shared written as text: ToString() out, Parse(text[, ignoreCase])
        /// or From(text) in.
        /// </summary>
        private sealed class TextValueConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
                // The namespace check keeps System types that also have Parse, such as
                // DateTimeOffset, out of this converter. Enums are left to StringEnumConverter.
                return !type.IsEnum && type.Namespace?.StartsWith("Weldeza.Shared") == true && reader(type) != null;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;

                var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
                var read = Json.reader(type);
                // A non-string token is passed as its text, so a number 5 arrives as "5".
                var text = reader.Value?.ToString();
                // The two-parameter form is called with ignoreCase true.
                return read.Invoke(null, read.GetParameters().Length == 2 ? new object[] { text, true } : new object[] { text });
            }

            /// <summary>
            /// ToString() must give text that the chosen Parse or From accepts, or the value will
            /// not read back.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
                => writer.WriteValue(value.ToString());
        }

        /// <summary>
        /// Picks a public static Parse or From that returns the type and takes a string first. The
        /// longest one wins if its second parameter is a bool: given Parse(string) and
        /// Parse(string, bool), Parse(string, bool) is used. Null when none matches, which makes
        /// CanConvert false.
        /// </summary>
        private static MethodInfo reader(Type type)
            => type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Where(m => (m.Name == "Parse" || m.Name == "From") && m.ReturnType == type && m.GetParameters().FirstOrDefault()?.ParameterType == typeof(string))
                .OrderByDescending(m => m.GetParameters().Length)
                .FirstOrDefault(m => m.GetParameters().Length == 1 || m.GetParameters()[1].ParameterType == typeof(bool));
    }
}
