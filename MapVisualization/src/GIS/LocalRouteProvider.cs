/*
 * Fetches routes between two coordinates from an HTTP routing service and turns them into GMap
 * routes. Setting ServiceUrl replaces the HTTP client, pings the host and calls the service's
 * Initialize action to decide IsAvailable; the constructor does this with the registry value or a
 * built-in default. GetRoute then returns null at once while the service is unavailable. Otherwise
 * it sends a blocking GET and returns start, the service's way points and end as one route.
 */
using System;

using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;

using GMap.NET;
using Microsoft.Win32;
using Synoro.Products.Common;

namespace Synoro.Products.TourPlanner.MapVisualization.GIS
{
    public class LocalRouteProvider : RoutingProvider
    {
        private string mServiceUrl;
        private HttpClient mClient;

        public string ServiceUrl
        {
            get { return mServiceUrl; }
            set
            {
                mServiceUrl = value;
                UpdateConnection();
            }
        }

        /// <summary>
        /// The address-based overload always throws; callers must pass coordinates.
        /// </summary>
        public GMap.NET.MapRoute GetRoute(string start, string end, bool avoidHighways, bool walkingMode, int Zoom)
        {
            throw new NotImplementedException("use GetRoute(PointLatLng start, PointLatLng end...");
        }

        public GMap.NET.MapRoute GetRoute(GMap.NET.PointLatLng start, GMap.NET.PointLatLng end, bool avoidHighways, bool walkingMode, int Zoom)
        {
            if (!IsAvailable)
                return null;

            // Formatting uses the current culture, so a decimal comma is turned into a dot, e.g.
            // 51,5 becomes 51.5; the template itself holds no commas.
            string sRequest = String.Format("GetRoute?flat={0}&flng={1}&tlat={2}&tlng={3}",
                start.Lat, start.Lng, end.Lat, end.Lng).Replace(",", ".");

            // Blocks until the response arrives; the relative request is resolved against the
            // client's BaseAddress.
            HttpResponseMessage qResponse = mClient.GetAsync(sRequest).Result;

            if (qResponse.IsSuccessStatusCode)
            {
                RouteResult qResult = 
                    qResponse.Content.ReadAsAsync<RouteResult>().Result;

                // A non-empty error message from the service, like a failed status code, makes the
                // method return null.
                if (String.IsNullOrWhiteSpace(qResult.ErrorMessage))
                {
                    List<PointLatLng> qRoute = new List<PointLatLng>();
                    qRoute.Add(start);
                    qRoute.AddRange(qResult.WayPoints);
                    qRoute.Add(end);
                    
                    return new MapRoute(qRoute, "");
                }
            }

            return null;
        }

        #region Client / Server Helper Methods

        public class RouteResult
        {
            public string ErrorMessage { get; set; }
            public double TotalDistance { get; set; }
            public List<PointLatLng> WayPoints { get; set; }
        }

        private bool PingHost(string address)
        {
            bool bSuccess = false;
            Ping qPing = new Ping();
            try
            {
                PingReply qPingReply;
                qPingReply = qPing.Send(address);
                bSuccess = qPingReply.Status == IPStatus.Success;
            }
            catch (System.Net.NetworkInformation.PingException) { }

            return bSuccess;
        }

        /// <summary>
        /// Disposes the previous client before creating a new one. A null or malformed ServiceUrl
        /// makes the Uri constructor throw out of the setter.
        /// </summary>
        private void UpdateConnection()
        {
            if (mClient != null)
            {
                mClient.Dispose();
                mClient = null;
            }

            mClient = new HttpClient();

            Uri qUri = new Uri(ServiceUrl);
            string sAddress = qUri.Host;

            mClient.BaseAddress = qUri;
            
            // Only a host answering the ping is asked to initialize; a PingException counts as no
            // answer.
            if (PingHost(sAddress))
            {
                // Ping server to see if it is running
                try
                {
                    mClient.DefaultRequestHeaders.Accept.Add(
                        new MediaTypeWithQualityHeaderValue("application/json"));

                    // Initialize it
                    var qResult = mClient.GetAsync("Initialize").Result;
                    // Reached once the Initialize call returns any response, whatever its status
                    // code; an exception from that call or the header setup leads to the catch
                    // instead.
                    IsAvailable = true;
                }
                catch
                {
                    IsAvailable = false;
                }
            }
            else
            {
                IsAvailable = false;
            }
        }

        #endregion Client / Server Helper Methods

        public LocalRouteProvider() : base()
        {
            ServiceUrl = GetServiceUrlSetting() ?? "http://routeserver.example:10700/Routing/Routing.svc/";
        }

        /// <summary>
        /// The setting RouteServiceUrl, beside GISCore's settings of the Tour Planner; null when
        /// it is not set.
        /// </summary>
        private static string GetServiceUrlSetting()
        {
            const string appkey = @"Software\synoro\Tour Planner";
            try
            {
                // Falls back to the second lookup when the first finds no key.
                RegistryKey key = RegistryExtensions.GetKey(false, appkey) ?? RegistryExtensions.GetKey(true, appkey);
                return key == null ? null : RegistryExtensions.GetValue<string>(key, "RouteServiceUrl", null);
            }
            catch
            {
                // Any failure reading the setting yields null, so the constructor uses its default
                // address.
                return null;
            }
        }

        public bool IsAvailable { get; private set; }
    }
}
