// Stand-in for the Core Service server, of which only WatermarkController (006) is here. It
// listens on the loopback address only, hands each request to ASP.NET Web API (the real 006
// controller and the stand-in controllers beside this file) and writes back the response.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using System.Web.Http.Hosting;
using CoreServiceAPI.Controllers;
using Selmevex.Core.Framework.Preferences;

namespace CoreServiceStandIn
{
    public static class Program
    {
        private static int Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "5180", CultureInfo.InvariantCulture);
            string dbConnectionString = ControllerCommon.GetDbConnectionString();
            CoreServiceStore.CreateSchema(dbConnectionString);
            CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled = false;

            var configuration = new HttpConfiguration();
            configuration.Routes.MapHttpRoute("DefaultApi", "coreservice/api/{controller}/{id}", new { id = RouteParameter.Optional });
            // Controllers are looked up in the 006 assembly and this one only: the framework
            // assembly holds WPF types that can't be loaded here.
            configuration.Services.Replace(typeof(IAssembliesResolver), new ControllerAssemblies());

            using (var server = new HttpServer(configuration))
            using (var invoker = new HttpMessageInvoker(server, false))
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                Console.WriteLine($"Core Service stand-in (only WatermarkController is the real service) listening on http://127.0.0.1:{port}/coreservice/api/");
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(invoker, context));
                }
            }
        }

        private sealed class ControllerAssemblies : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies()
            {
                return new[] { typeof(WatermarkController).Assembly, typeof(Program).Assembly };
            }
        }

        private static void Answer(HttpMessageInvoker invoker, HttpListenerContext context)
        {
            try
            {
                using (HttpRequestMessage request = ToRequestMessage(context.Request))
                using (HttpResponseMessage response = invoker.SendAsync(request, CancellationToken.None).Result)
                {
                    WriteResponse(response, context.Response);
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static HttpRequestMessage ToRequestMessage(HttpListenerRequest listenerRequest)
        {
            var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url);
            if (listenerRequest.HasEntityBody)
                request.Content = new StreamContent(listenerRequest.InputStream);
            foreach (string name in listenerRequest.Headers.AllKeys)
            {
                string[] values = listenerRequest.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values))
                    request.Content?.Headers.TryAddWithoutValidation(name, values);
            }

            // Only loopback callers reach this server.
            request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => true);
            return request;
        }

        private static void WriteResponse(HttpResponseMessage response, HttpListenerResponse listenerResponse)
        {
            listenerResponse.StatusCode = (int)response.StatusCode;
            foreach (var header in response.Headers.Where(h => h.Key != "Transfer-Encoding"))
                listenerResponse.Headers.Add(header.Key, string.Join(", ", header.Value));
            if (response.Content == null)
                return;

            byte[] body = response.Content.ReadAsByteArrayAsync().Result;
            foreach (var header in response.Content.Headers.Where(h => h.Key != "Content-Length"))
            {
                if (header.Key == "Content-Type")
                    listenerResponse.ContentType = string.Join(", ", header.Value);
                else
                    listenerResponse.Headers.Add(header.Key, string.Join(", ", header.Value));
            }

            listenerResponse.ContentLength64 = body.Length;
            listenerResponse.OutputStream.Write(body, 0, body.Length);
        }
    }
}
