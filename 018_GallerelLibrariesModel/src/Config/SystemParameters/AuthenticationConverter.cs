/*
 * A Newtonsoft JsonConverter for Authentication objects, which decrypts secrets on read and
 * encrypts them on write using the two delegates passed to the constructor. ReadJson returns null
 * when Type is absent or empty, and otherwise builds a ClientCredentialsAuth or BasicAuth chosen
 * by the Type string. WriteJson writes Enabled and Type first, then the fields for that type. The
 * async delegates are waited on synchronously, which blocks the calling thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Model.Config.SystemParameters;

public class AuthenticationConverter : JsonConverter
{
    /// <summary>
    /// _encrypt is used only by WriteJson and _decrypt only by ReadJson.
    /// </summary>
    Func<string, Task<string?>> _encrypt;
    Func<string, Task<string?>> _decrypt;

    public AuthenticationConverter(Func<string, Task<string?>> encrypt, Func<string, Task<string?>> decrypt)
    {
        _encrypt = encrypt;
        _decrypt = decrypt;
    }

    public override bool CanConvert(Type objectType)
    {
        // Matches Authentication and classes deriving directly from it. A class two levels down is
        // not matched, because only BaseType is compared.
        return (objectType == typeof(Authentication) || objectType.BaseType == typeof(Authentication));
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON null token yields null without loading an object.
        if (reader.TokenType == JsonToken.Null)
            return null;

        JObject jo = JObject.Load(reader);

        // Type must be present, must not be JSON null and must not be an empty string. Otherwise
        // the whole object reads as null, even if other fields are filled.
        if (!(jo.TryGetValue("Type", out JToken? typeToken) && typeToken.Type != JTokenType.Null && !string.IsNullOrEmpty(typeToken.Value<string>())))
        {
            //if incomming JSON looks like this.
            /*
            "Authentication": {
                "Enabled" : false,
                  "Type": "",
                  "Username": "",
                  "Password": ""
                }               
            */
            //Return to null, no authentication, performed.
            return null;
        }

        // The null-forgiving operators rely on the check above having confirmed a non-empty Type.
        string authenticationType = jo["Type"]!.Value<string>()!;

        if (authenticationType == AuthenticationTypes.OAuth)
        {
            string? clientSecret = jo.Value<string>("ClientSecret");

            // Empty or whitespace secrets are kept as read and are not passed to _decrypt.
            if (!string.IsNullOrWhiteSpace(clientSecret))
            {
                clientSecret = _decrypt(clientSecret).GetAwaiter().GetResult();
            }

            // Enabled becomes false when the field is missing or null.
            return new ClientCredentialsAuth
            { 
                Enabled = jo.Value<bool?>("Enabled") ?? false, 
                ClientId = jo.Value<string?>("ClientId"), 
                ClientSecret = clientSecret, 
                OpenIdEndpointConfiguration = jo.Value<string?>("OpenIdEndpointConfiguration"), 
                Scope = jo.Value<string?>("Scope") 
            };
        }
        else if (authenticationType == AuthenticationTypes.Basic)
        {
            string? password = jo.Value<string>("Password");

            if (!string.IsNullOrWhiteSpace(password))
            {
                password = _decrypt(password).GetAwaiter().GetResult();
            }

            return new BasicAuth 
            { 
                Enabled = jo.Value<bool?>("Enabled") ?? false,
                Username = jo.Value<string?>("Username"), 
                Password = password 
            };
        }
        else
        {
            // Any other Type string throws, including one that differs only in case, since string
            // == compares ordinally.
            throw new Exception($"Unknown authentication type '{authenticationType}'.");
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        // The branch taken is chosen by the Type property, not the runtime class. If they
        // disagree, the as casts below yield null and the property access throws.
        var auth = (value as Authentication)!;

        // Writing the properties may look different for each type of AuthenticationConverter, so we use the type.
        writer.WriteStartObject();
        writer.WritePropertyName("Enabled");
        writer.WriteValue(auth.Enabled);
        writer.WritePropertyName("Type");
        writer.WriteValue(auth.Type);

        switch (auth.Type)
        {
            case AuthenticationTypes.OAuth:
                var a1 = (value as ClientCredentialsAuth)!;

                writer.WritePropertyName("ClientId");
                writer.WriteValue(a1.ClientId);

                writer.WritePropertyName("ClientSecret");
                // The object keeps the plain secret, while the JSON receives whatever _encrypt
                // returns for it.
                writer.WriteValue(_encrypt(a1.ClientSecret!).GetAwaiter().GetResult());

                writer.WritePropertyName("OpenIdEndpointConfiguration");
                writer.WriteValue(a1.OpenIdEndpointConfiguration);

                writer.WritePropertyName("Scope");
                writer.WriteValue(a1.Scope);

                break;

            case AuthenticationTypes.Basic:
                var a2 = (value as BasicAuth)!;

                writer.WritePropertyName("Username");
                writer.WriteValue(a2.Username);

                writer.WritePropertyName("Password");
                writer.WriteValue(_encrypt(a2.Password!).GetAwaiter().GetResult());

                break;

            default:
                // The throw happens after the object start, Enabled and Type have already been
                // written.
                throw new Exception($"Unknown authentication type '{auth.Type}'.");
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Returns true only when the secret is non-null and does not contain the thumbprint text. For
    /// example, a Password of "abc" with thumbprint "T1" gives true. A null secret, a mismatched
    /// class or an unknown Type gives false.
    /// </summary>
    public static async Task<bool> IsEncryptionNeeded(string thumbprint, Authentication auth)
    {
        switch (auth.Type)
        {
            case AuthenticationTypes.OAuth:
                if(auth is ClientCredentialsAuth a1)
                {
                    // A null secret makes the comparison null == false, which is false.
                    return a1.ClientSecret?.Contains(thumbprint) == false;
                }
                return false;

            case AuthenticationTypes.Basic:
                if (auth is BasicAuth a2)
                {
                    return a2.Password?.Contains(thumbprint) == false;
                }
                return false;

            default:
                return false;
        }
    }
}
