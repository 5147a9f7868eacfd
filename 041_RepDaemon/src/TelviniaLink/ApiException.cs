/*
 * Exception raised with a message and the server's error object, which callers read back through
 * ServerError.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Net.Sockets;
using RepGestionBase;
using System.Net.NetworkInformation;
using VReport;
using System.Xml.Serialization;
using TemplateObjet;
using RepDaemon.TelviniaLink.Models;

namespace RepDaemon.TelviniaLink {
    public class ApiException : Exception {
        protected ServerError _ServerError;
        public ServerError ServerError => _ServerError;
        /// <summary>
        /// Internal, so only code in this assembly raises it.
        /// </summary>
        internal ApiException(string msg, ServerError error) : base(msg)
        {
            _ServerError = error;
        }
    }
}
