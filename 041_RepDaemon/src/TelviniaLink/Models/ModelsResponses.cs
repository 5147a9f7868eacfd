/*
 * Plain data classes that Json.NET maps to and from the snake_case JSON of the remote API through
 * JsonProperty names. They hold no logic; fields missing from a reply keep their defaults, such as
 * null, 0, false or DateTime.MinValue, and JSON keys with no matching field are ignored by
 * default.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using RepDaemon.TelviniaLink.Models;

namespace RepDaemon.TelviniaLink.Models
{
    /// <summary>
    /// Has no JsonProperty attribute, so its field binds by its own name; ApiException carries an
    /// instance of it.
    /// </summary>
    public class ServerError
    {
        public string Message;
    }
    public class ProfileResponse {
        [JsonProperty("connection_type")] public string ConnectionType;
        [JsonProperty("uid")] public string Uid;
        [JsonProperty("display_name")] public string DisplayName;
        [JsonProperty("mail")] public string Mail;
        /// <summary>
        /// A missing key leaves this list null rather than empty.
        /// </summary>
        [JsonProperty("rights")] public List<string> Rights;
    }

    public class InstallEndpointResponse {
        [JsonProperty("guid")] public string Guid;
        [JsonProperty("uid")] public string Uid;
        [JsonProperty("product_code")] public string ProductCode;
        [JsonProperty("service_code")] public string ServiceCode;
        [JsonProperty("key")] public string Key;
    }

    public class MetricsDataResponse {
        [JsonProperty("wait_before_another_collect")] public long WaitBeforeAnotherCollect;
    }
    /// <summary>
    /// Request body sending a list of code/value measures for one endpoint together with a token.
    /// </summary>
    public class MetricsDataRequest {
        [JsonProperty("endpoint_name")] public string EndpointName;
        [JsonProperty("token")] public string Token;
        [JsonProperty("measures")] public List<MetricData> Measures;
    }

    public class ServiceGetParamResponse {
        /// <summary>
        /// A list here, whereas Service.Parameters holds a single ServiceParam under the params
        /// key.
        /// </summary>
        [JsonProperty("parameters")] public List<ServiceParam> Parameters;
    }
    /// <summary>
    /// Has no fields, so deserializing into it accepts any JSON object and keeps nothing.
    /// </summary>
    public class ProductParamsResponse {
    }
    public class ProductParamsRequest {
        [JsonProperty("product_params")] public List<ProductParamValue> ProductParams;
    }

    /// <summary>
    /// Same fields and keys as Service2; its parent and children are typed Service2, which refers
    /// to itself, so nesting can go as deep as the JSON does.
    /// </summary>
    public class Service {
        [JsonProperty("service_code")] public string ServiceCode;
        [JsonProperty("product_code")] public string ProductCode;
        [JsonProperty("status")] public long Status;
        [JsonProperty("properties_flag")] public long PropertiesFlag;
        [JsonProperty("owner_legal_name")] public string OwnerLegalName;
        [JsonProperty("owner_legal_form")] public string OwnerLegalForm;
        /// <summary>
        /// Non-nullable DateTime: a JSON null here makes Json.NET throw, while an absent key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("creation_date")] public DateTime CreationDate;
        [JsonProperty("birth_day")] public DateTime BirthDay;
        [JsonProperty("expiration_date")] public DateTime ExpirationDate;
        [JsonProperty("contact")] public Models.Contact Contact;
        [JsonProperty("params")] public ServiceParam Parameters;
        [JsonProperty("parent_service")] public Models.Service2 ParentService;
        [JsonProperty("child_services")] public List<Models.Service2> ChildServices;
    }

    public class MetricData {
        [JsonProperty("code")] public string Code;
        [JsonProperty("value")] public string Value;
    }

    /// <summary>
    /// value and current_value are separate strings; auto_conf and is_locked bind as booleans.
    /// </summary>
    public class ServiceParam {
        [JsonProperty("code")] public string Code;
        [JsonProperty("value")] public string Value;
        [JsonProperty("current_value")] public string CurrentValue;
        [JsonProperty("auto_conf")] public bool AutoConf;
        [JsonProperty("is_locked")] public bool IsLocked;
    }
    /// <summary>
    /// Element of the list sent in ProductParamsRequest; all four fields, type included, are plain
    /// strings.
    /// </summary>
    public class ProductParamValue {
        [JsonProperty("code")] public string Code;
        [JsonProperty("name")] public string Name;
        [JsonProperty("type")] public string Type;
        [JsonProperty("value")] public string Value;
    }

    public class Contact {
        [JsonProperty("id")] public string Id;
        [JsonProperty("title")] public string Title;
        [JsonProperty("firstname")] public string Firstname;
        [JsonProperty("lastname")] public string Lastname;
        [JsonProperty("mail")] public string Mail;
        [JsonProperty("mobile")] public string Mobile;
        [JsonProperty("postal_address_mentions")] public string PostalAddressMentions;
        [JsonProperty("postal_address_office")] public string PostalAddressOffice;
        [JsonProperty("postal_address_street")] public string PostalAddressStreet;
        [JsonProperty("postal_address_zip_code")] public string PostalAddressZipCode;
        [JsonProperty("postal_address_city")] public string PostalAddressCity;
        [JsonProperty("postal_address_country")] public string PostalAddressCountry;
        /// <summary>
        /// The JSON key starts with an underscore, unlike the other contact keys, and the whole
        /// value binds as one string.
        /// </summary>
        [JsonProperty("_sftppub_keys")] public string SftppubKeys;
    }
    public class Service2 {
        [JsonProperty("service_code")] public string ServiceCode;
        [JsonProperty("product_code")] public string ProductCode;
        [JsonProperty("status")] public long Status;
        [JsonProperty("properties_flag")] public long PropertiesFlag;
        [JsonProperty("owner_legal_name")] public string OwnerLegalName;
        [JsonProperty("owner_legal_form")] public string OwnerLegalForm;
        [JsonProperty("creation_date")] public DateTime CreationDate;
        [JsonProperty("birth_day")] public DateTime BirthDay;
        [JsonProperty("expiration_date")] public DateTime ExpirationDate;
        [JsonProperty("contact")] public Models.Contact Contact;
        [JsonProperty("params")] public ServiceParam Parameters;
        [JsonProperty("parent_service")] public Models.Service2 ParentService;
        [JsonProperty("child_services")] public List<Models.Service2> ChildServices;
    }

    public class AcmeResponse {
        [JsonProperty("admin_mail")] public string AdminMail;
        [JsonProperty("organization")] public string Organization;
        [JsonProperty("country_name")] public string CountryName;
        [JsonProperty("locality")] public string Locality;
        [JsonProperty("state")] public string State;
    }

    /// <summary>
    /// Holds le as a string, whereas DynDnsInfo binds the same key as a bool.
    /// </summary>
    public class DynDnsInfoResponse {
        [JsonProperty("domain")] public string Domain;
        [JsonProperty("le")] public string Le;
    }
    /// <summary>
    /// Single-field body carrying the challenge text.
    /// </summary>
    public class AcmeChallengeRequest {
        [JsonProperty("challenge")] public string Challenge;
    }
    /// <summary>
    /// Addresses travel as text and the port as a 64-bit number.
    /// </summary>
    public class DynDnsUpdate {
        [JsonProperty("ipv4")] public string Ipv4;
        [JsonProperty("ipv6")] public string Ipv6;
        [JsonProperty("port")] public long Port;
    }
    public class DynDnsInfo {
        [JsonProperty("domain")] public string Domain;
        [JsonProperty("le")] public bool Le;
    }
    /// <summary>
    /// Wraps one address string under the ip key.
    /// </summary>
    public class DynDnsIp {
        [JsonProperty("ip")] public string Ip;
    }
}
