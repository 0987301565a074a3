/*
 * Connects the add-in to a Pipeline REST service. AuthenticatePipeline builds the base address
 * from settings, logs on and stores the returned signature, and each later request adds that
 * signature as a query parameter. The GET helpers fetch one job, all houses, or job lists, and
 * deserialize the JSON body with Newtonsoft. The export path turns collected model products into a
 * BIMImport, attaches fixed option and config entries, serializes it and posts it.
 * AuthenticatePipeline must run before any other call, because only it sets the site path and the
 * client manager that the other methods read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web;
using Pipeline.Shared.DataTypes;
using Pipeline.Shared.DataTypes.Entities;
using Pipeline.ClientManager;
using Pipeline.ClientManager.Client;
using RestSharp;
using Newtonsoft.Json;
using QuaveVex.Revit.XRAY.Properties;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.ScanningEngine;

namespace QuaveVex.Revit.XRAY.Pipeline
{
    static class Pipeline
    {
        internal static string PipelineSitePath;
        /// <summary>
        /// Logged-on client manager, replaced on every authentication. GetJobFromPipeline reads its
        /// Signature, while the other requests read the copy kept in settings.
        /// </summary>
        internal static ResourceClientManager resource;
        /// <summary>
        /// Returns true once logon succeeds and the signature is stored. Any exception from
        /// decrypting the password or from Logon is caught and reported only as false, and in that
        /// case the earlier settings signature is left in place.
        /// </summary>
        internal static bool AuthenticatePipeline()
        {
            PipelineSitePath = Settings.Default.PipelineSitePath + ":" + Settings.Default.PipelinePort;
            resource = new ResourceClientManager();
            try
            {
                string username = Settings.Default.PipelineUser;
                // The stored password is encrypted; it is decrypted and turned into a plain string
                // just before logon.
                string password = Helpers.Utils.Conversion.ToInsecureString(Helpers.Utils.Conversion.DecryptString(Settings.Default.PipelinePass));
                resource.RootUri = PipelineSitePath;
                var logonResult = resource.Logon(username, password);
                resource.Signature = logonResult.Signature;
                // Copying the signature into settings lets the other requests use it without going
                // through resource.
                Settings.Default.PipelineSignature = resource.Signature;
                return true;
            }
            catch (Exception ex) 
            {
                return false;
            }
        }

        internal static string GetJobFromPipeline()
        {
            string jobNum = "";
            // The job id is fixed in the route, so this always requests the same job. It needs
            // resource to have been created by AuthenticatePipeline.
            var client = new RestClient(PipelineSitePath + "/jobs/GetJobById/1340?Signature=" + resource.Signature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            global::Pipeline.Shared.DataTypes.Entities.Job job = JsonConvert.DeserializeObject<global::Pipeline.Shared.DataTypes.Entities.Job>(response.Content);
            // Only the job's Number is used, converted to its string form.
            jobNum = job.Number.ToString();
            return jobNum;
        }

        /// <summary>
        /// Downloads every house. The empty collection created first is replaced by the
        /// deserialized result, so the returned value is whatever the JSON body yields.
        /// </summary>
        internal static ObservableCollection<House> GetAllHousesFromPipeline()
        {
            ObservableCollection<House> allHouses = new ObservableCollection<House>();
            var client = new RestClient(PipelineSitePath + "/houses/GetAllHouses?Signature=" + Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            allHouses = JsonConvert.DeserializeObject<ObservableCollection< House>>(response.Content);
            return allHouses;
        }
       
        internal static ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job> GetAllJobsFromPipeline()
        {
            ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job> allJobs = new ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job>();
            // The configured user name goes into the path, just before the signature query.
            var client = new RestClient(PipelineSitePath + "/jobs/GetAllJob/" + Settings.Default.PipelineUser + "?Signature=" + Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            allJobs = JsonConvert.DeserializeObject<ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job>>(response.Content);
            return allJobs;
        }
        internal static ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job> GetAllActiveJobsFromPipeline()
        {
            ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job> allJobs = new ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job>();
            // Same request as GetAllJobsFromPipeline except for the GetAllActiveJobs route; the
            // raw body is also echoed to the console.
            var client = new RestClient(PipelineSitePath + "/jobs/GetAllActiveJobs/" + Settings.Default.PipelineUser + "?Signature=" + Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            allJobs = JsonConvert.DeserializeObject<ObservableCollection<global::Pipeline.Shared.DataTypes.Entities.Job>>(response.Content);
            return allJobs;
        }

        /// <summary>
        /// Maps each product in ec.FullProducts to one BIMImportProduct, keeping the same order; an
        /// empty collector gives an empty list.
        /// </summary>
        internal static List<BIMImportProduct> ConvertProductsToPipeline(ElementCollector ec)
        {
            List<BIMImportProduct> bimProducts = new List<BIMImportProduct>();
            foreach (Product product in ec.FullProducts)
            {
                BIMImportProduct newProduct = new BIMImportProduct();
                newProduct.Name = product.Name;
                newProduct.Description = product.Desc;
                // The product's ParameterValue is sent as the level.
                newProduct.Level = product.ParameterValue;
                newProduct.SKU = product.SKU;
                newProduct.Unit = product.Unit;
                // If the quantity cannot be converted, Convert.ToDecimal throws and no list is
                // returned.
                newProduct.Quantity = Convert.ToDecimal(product.Quantity);
                newProduct.Use = product.Use;
                newProduct.Phase = product.Phase;
                newProduct.Style = product.Style;
                newProduct.ElementIds = new List<BIMImportProductElementIds>();
                // Each product carries exactly one element id, its UniqueId.
                BIMImportProductElementIds elementId = new BIMImportProductElementIds()
                {
                    Value=product.UniqueId
                };
                newProduct.ElementIds.Add(elementId);
                // Config, Option and Parameters are left null on each product; configs and options
                // are attached at the import level instead.
                newProduct.Config = null;
                newProduct.Option = null;
                newProduct.Parameters = null;
                bimProducts.Add(newProduct);
            }
            return bimProducts;
        }

        /// <summary>
        /// Builds the import header from the asset arguments, attaches fixed options and configs,
        /// converts the collector's products, posts the whole import and returns the send result.
        /// </summary>
        internal static bool CreateBIMImportToPipeline(ElementCollector _ec, string _assetType, string _assetName, string _assetNumber, int _assetID)
        {
            BIMImport newBIMImport = new BIMImport();
            newBIMImport.AssetType = _assetType;
            newBIMImport.AssetName = _assetName;
            newBIMImport.AssetNumber = _assetNumber;
            // The source name, source type and import type are fixed strings sent unchanged with
            // every import.
            newBIMImport.ImportSourceType = "API_Call";
            newBIMImport.SourceName = "BIM";
            newBIMImport.ImportType = "Modify Delta Elevations";

            BIMImportOption newBIMOption = new BIMImportOption()
            {
                Abbreviation = "777",
                Code = "777",
                Condition = "TestCondition",
                Name = "TestOption"
            };
            BIMImportOption newBIMOption2 = new BIMImportOption()
            {
                Abbreviation = "7772",
                Code = "7772",
                Condition = "TestCondition2",
                Name = "TestOption2"
            };

            BIMImportConfig newBIMConfiguration = new BIMImportConfig()
            {
                Code = "777",
                Description = "Test Configuration",
                Name = "TestConfig"
            };
            BIMImportConfig newBIMConfiguration2 = new BIMImportConfig()
            {
                Code = "7772",
                Description = "Test Configuration2",
                Name = "TestConfig2"
            };

            // The links are asymmetric. Option one points to config one, config two holds option
            // two, and the import lists only config two and option one. As a result, config one
            // and option two reach the JSON only nested inside the other two.
            newBIMOption.Config = newBIMConfiguration;
            newBIMConfiguration2.Options = new List<BIMImportOption>();
            newBIMConfiguration2.Options.Add(newBIMOption2);
            newBIMImport.Configs = new List<BIMImportConfig>();
            newBIMImport.Configs.Add(newBIMConfiguration2);
            newBIMImport.Options = new List<BIMImportOption>();
            newBIMImport.Options.Add(newBIMOption);


            newBIMImport.Products = ConvertProductsToPipeline(_ec);
            bool result = SendProductsToPipeline(newBIMImport);
            return result;
        }

        internal static bool SendProductsToPipeline(BIMImport import)
        {
            // Posts to the BIM quantities import route with the signature kept in settings.
            var client = new RestClient(PipelineSitePath + "/builderbom/ImportBIMQuantities?Signature=" + Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            // The whole import, including nested products, configs and options, is serialized and
            // sent as the raw JSON body.
            string jsonProducts = JsonConvert.SerializeObject(import);
            request.AddParameter("application/json", jsonProducts, ParameterType.RequestBody);

            IRestResponse response = client.Execute(request);
            string result = response.Content;
            // Success needs the body to be exactly true in lowercase. A reply of True, a quoted
            // "true", or an empty body from a failed request all return false.
            if(result == "true")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
