namespace WebServiceCore.RestApi
{
    /// <summary>
    /// Le paramètre d'API REST est lu dans le corps de la requête (JSON ou XML)
    /// </summary>
    public class RestApiBodyParamAttribute : RestApiParamAttribute
    {
        public RestApiBodyParamAttribute()
        {
            Location = ParamLocation.Body;
        }
    }
}
