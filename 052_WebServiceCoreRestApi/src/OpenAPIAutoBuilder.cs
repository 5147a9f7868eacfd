namespace WebServiceCore.RestApi
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using EmbeddedHttpServer;
    using EmbeddedHttpServer.Core;
    using LoadResources;
    using Microsoft.OpenApi.Any;
    using Microsoft.OpenApi.Models;
    using Newtonsoft.Json;

    /// <summary>
    /// Construit la documentation OpenAPI d'une API REST à partir de ses méthodes (<see cref="RestApiAttribute"/>),
    /// de leurs paramètres et de leurs descriptions (<see cref="RestApiDocAttribute"/>).
    /// </summary>
    public class OpenAPIAutoBuilder
    {
        /// <summary>
        /// Nom du schéma de sécurité : clé d'API dans l'en-tête x-api-key
        /// </summary>
        public const string API_KEY_SCHEME = "api-key";

        private readonly HttpRequest _Request;
        private readonly RestAPIManager _Manager;
        private readonly bool _GeneratePrivateDoc;
        private readonly bool _EnumAsString;
        private readonly Dictionary<Type, string> _SchemaNames = new Dictionary<Type, string>();
        private OpenApiDocument _Document;

        /// <summary>
        /// Préparer la documentation
        /// </summary>
        /// <param name="request">la requête qui demande la documentation : les énumérations sont décrites comme
        /// l'appelant les recevra (en texte si son agent contient « enum_as_str; »)</param>
        /// <param name="manager">le contrôleur qui expose l'API (pour reconnaître les paramètres injectés)</param>
        /// <param name="generatePrivateDoc">inclure la documentation technique ; aucune ressource n'étant marquée
        /// privée, toutes sont documentées</param>
        public OpenAPIAutoBuilder(HttpRequest request, RestAPIManager manager, bool generatePrivateDoc)
        {
            _Request = request;
            _Manager = manager;
            _GeneratePrivateDoc = generatePrivateDoc;
            _EnumAsString = request?.UserAgent.Contains("enum_as_str;") ?? false;
        }

        /// <summary>
        /// Construit la documentation d'une API ; les chemins sont relatifs à <paramref name="basePath"/>
        /// </summary>
        internal OpenApiDocument BuildDocumentation(string basePath, RestAPIManager.Documentation documentation)
        {
            _Document = new OpenApiDocument
            {
                Info = new OpenApiInfo
                {
                    Title = "API " + documentation.ApiName,
                    Version = LoadPack.ProductVersion.ToString(),
                    Description = documentation.README
                },
                Servers = new List<OpenApiServer>(),
                Paths = new OpenApiPaths(),
                Components = new OpenApiComponents()
            };

            _Document.Components.SecuritySchemes[API_KEY_SCHEME] = new OpenApiSecurityScheme
            {
                Type = SecuritySchemeType.ApiKey,
                In = ParameterLocation.Header,
                Name = "x-api-key",
                Description = "Identifiant et secret de l'accès applicatif, séparés par « / »"
            };
            _Document.SecurityRequirements.Add(new OpenApiSecurityRequirement
            {
                { new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = API_KEY_SCHEME } }, new List<string>() }
            });

            foreach (RestAPIManager.Route route in documentation.Routes)
            {
                string path = route.Path;
                if (path.StartsWith(basePath + "/", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring(basePath.Length);
                }
                if (!path.StartsWith("/"))
                {
                    path = "/" + path;
                }

                if (!_Document.Paths.TryGetValue(path, out OpenApiPathItem item))
                {
                    item = new OpenApiPathItem { Description = GetDoc(route.Method) };
                    _Document.Paths.Add(path, item);
                }
                item.Operations[GetOperationType(route.Method)] = BuildOperation(route, documentation.ApiName);
            }

            return _Document;
        }

        private static OperationType GetOperationType(MethodInfo method)
        {
            switch (RestAPIManager.GuessActionFromMethodName(method))
            {
                case HttpServer.METHOD_POST: return OperationType.Post;
                case HttpServer.METHOD_PUT: return OperationType.Put;
                case HttpServer.METHOD_DELETE: return OperationType.Delete;
                case HttpServer.METHOD_PATCH: return OperationType.Patch;
                default: return OperationType.Get;
            }
        }

        private static string GetDoc(ICustomAttributeProvider member)
        {
            var doc = member.GetCustomAttributes(typeof(RestApiDocAttribute), true).OfType<RestApiDocAttribute>().FirstOrDefault();
            if (doc != null)
            {
                return doc.Description;
            }
            return member.GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>().FirstOrDefault()?.Description;
        }

        private OpenApiOperation BuildOperation(RestAPIManager.Route route, string apiName)
        {
            MethodInfo method = route.Method;
            var operation = new OpenApiOperation
            {
                OperationId = method.DeclaringType.Name + "." + method.Name,
                Summary = GetDoc(method),
                Tags = new List<OpenApiTag> { new OpenApiTag { Name = method.DeclaringType.Name } }
            };

            foreach (ParameterInfo p in method.GetParameters())
            {
                if (_Manager.IsInjected(p.ParameterType))
                {
                    continue;
                }

                var location = p.GetCustomAttribute<RestApiParamAttribute>(true);
                if (location != null && location.Location == ParamLocation.Body)
                {
                    string contentType = typeof(Stream).IsAssignableFrom(p.ParameterType) ? "application/octet-stream" : "application/json";
                    operation.RequestBody = new OpenApiRequestBody
                    {
                        Description = GetDoc(p),
                        Required = !p.HasDefaultValue,
                        Content = { [contentType] = new OpenApiMediaType { Schema = GetSchema(p.ParameterType) } }
                    };
                    continue;
                }

                bool inPath = route.Path.Contains("{" + p.Name + "}");
                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = p.Name,
                    In = inPath ? ParameterLocation.Path : ParameterLocation.Query,
                    Description = GetDoc(p),
                    Required = inPath || (!p.HasDefaultValue && Nullable.GetUnderlyingType(p.ParameterType) == null),
                    Schema = GetSchema(p.ParameterType)
                });
            }

            var ok = new OpenApiResponse { Description = "Succès" };
            Type resultType = GetResultType(method.ReturnType);
            if (resultType != null)
            {
                string contentType = typeof(Stream).IsAssignableFrom(resultType) ? "application/octet-stream" : "application/json";
                ok.Content[contentType] = new OpenApiMediaType { Schema = GetSchema(resultType) };
            }
            else if (method.GetCustomAttribute<RestApiAttribute>()?.ContentType is string produced)
            {
                ok.Content[produced] = new OpenApiMediaType { Schema = new OpenApiSchema { Type = "string", Format = "binary" } };
            }
            operation.Responses["200"] = ok;
            operation.Responses["default"] = new OpenApiResponse
            {
                Description = "Erreur",
                Content = { ["application/json"] = new OpenApiMediaType { Schema = GetSchema(typeof(RestApiError)) } }
            };
            return operation;
        }

        /// <summary>
        /// Type des données rendues par une méthode : sans Task ni <see cref="RestApiResult{T}"/> ; null si aucune
        /// </summary>
        private static Type GetResultType(Type returnType)
        {
            if (returnType == typeof(void) || returnType == typeof(Task) || returnType == typeof(RestApiResult))
            {
                return null;
            }
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                return GetResultType(returnType.GetGenericArguments()[0]);
            }
            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(RestApiResult<>))
            {
                return returnType.GetGenericArguments()[0];
            }
            return returnType;
        }

        /// <summary>
        /// Schéma d'un type : les classes et les structures sont décrites une fois dans les composants du document
        /// </summary>
        private OpenApiSchema GetSchema(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                OpenApiSchema schema = GetSchema(underlying);
                schema.Nullable = true;
                return schema;
            }

            if (type.IsEnum)
            {
                var schema = new OpenApiSchema { Type = _EnumAsString ? "string" : "integer" };
                foreach (object value in Enum.GetValues(type))
                {
                    schema.Enum.Add(_EnumAsString ? (IOpenApiAny)new OpenApiString(value.ToString()) : new OpenApiLong(Convert.ToInt64(value)));
                }
                return schema;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                case TypeCode.Char:
                    return new OpenApiSchema { Type = "string" };
                case TypeCode.Boolean:
                    return new OpenApiSchema { Type = "boolean" };
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                    return new OpenApiSchema { Type = "integer", Format = "int32" };
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return new OpenApiSchema { Type = "integer", Format = "int64" };
                case TypeCode.Single:
                    return new OpenApiSchema { Type = "number", Format = "float" };
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return new OpenApiSchema { Type = "number", Format = "double" };
                case TypeCode.DateTime:
                    return new OpenApiSchema { Type = "string", Format = "date-time" };
            }

            if (type == typeof(DateTimeOffset))
            {
                return new OpenApiSchema { Type = "string", Format = "date-time" };
            }
            if (type == typeof(Guid))
            {
                return new OpenApiSchema { Type = "string", Format = "uuid" };
            }
            if (type == typeof(byte[]))
            {
                return new OpenApiSchema { Type = "string", Format = "byte" };
            }
            if (typeof(Stream).IsAssignableFrom(type))
            {
                return new OpenApiSchema { Type = "string", Format = "binary" };
            }
            if (type == typeof(object))
            {
                return new OpenApiSchema { Type = "object" };
            }

            Type dictionary = FindGenericInterface(type, typeof(IDictionary<,>));
            if (dictionary != null)
            {
                return new OpenApiSchema { Type = "object", AdditionalProperties = GetSchema(dictionary.GetGenericArguments()[1]) };
            }
            if (type.IsArray)
            {
                return new OpenApiSchema { Type = "array", Items = GetSchema(type.GetElementType()) };
            }
            Type enumerable = FindGenericInterface(type, typeof(IEnumerable<>));
            if (enumerable != null)
            {
                return new OpenApiSchema { Type = "array", Items = GetSchema(enumerable.GetGenericArguments()[0]) };
            }
            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                return new OpenApiSchema { Type = "array", Items = new OpenApiSchema { Type = "object" } };
            }

            return new OpenApiSchema { Reference = new OpenApiReference { Type = ReferenceType.Schema, Id = GetComponentSchema(type) } };
        }

        private static Type FindGenericInterface(Type type, Type genericDefinition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericDefinition)
            {
                return type;
            }
            return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericDefinition);
        }

        /// <summary>
        /// Décrit une classe ou une structure dans les composants du document (une seule fois) et rend le nom de son
        /// schéma
        /// </summary>
        private string GetComponentSchema(Type type)
        {
            if (_SchemaNames.TryGetValue(type, out string name))
            {
                return name;
            }

            name = SchemaName(type);
            while (_Document.Components.Schemas.ContainsKey(name))
            {
                name += "_";
            }
            var schema = new OpenApiSchema { Type = "object", Description = GetDoc(type) };
            // enregistré avant de décrire les membres, pour les types qui se contiennent eux-mêmes
            _SchemaNames[type] = name;
            _Document.Components.Schemas[name] = schema;

            foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                Type memberType;
                if (member is FieldInfo field)
                {
                    memberType = field.FieldType;
                }
                else if (member is PropertyInfo property && property.CanRead && property.GetIndexParameters().Length == 0)
                {
                    memberType = property.PropertyType;
                }
                else
                {
                    continue;
                }
                if (member.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                {
                    continue;
                }

                string memberName = member.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? member.Name;
                OpenApiSchema memberSchema = GetSchema(memberType);
                string description = GetDoc(member);
                if (description != null)
                {
                    if (memberSchema.Reference != null)
                    {
                        // une référence ne porte pas de description : elle est enveloppée
                        memberSchema = new OpenApiSchema { AllOf = { memberSchema } };
                    }
                    memberSchema.Description = description;
                }
                schema.Properties[memberName] = memberSchema;
            }
            return name;
        }

        private static string SchemaName(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.Name.Replace("+", ".");
            }
            string baseName = type.Name.Substring(0, type.Name.IndexOf('`'));
            return baseName + "Of" + string.Join("And", type.GetGenericArguments().Select(SchemaName));
        }
    }
}
