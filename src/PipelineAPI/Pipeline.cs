/*
 * Wraps the remote pipeline service's builderbom, houses, jobs and General endpoints as static
 * calls, and turns a collected set of BIM products into an import that is either posted to that
 * service or written to local SQL tables. AuthenticatePipeline must run first, because it sets
 * PipelineSitePath and resource and stores the logon signature in settings. Most requests append
 * that stored signature as a Signature query parameter; GetJobFromPipeline reads the one held on
 * resource instead. Each request builds a new RestClient, runs it synchronously and deserializes
 * the response body with Newtonsoft.Json, and only GetBIMImportFiles looks at the status code.
 * Both import builders convert products through ConvertProductsToPipeline, and the remote builder
 * sends its result through SendProductsToPipeline.
 */
using QuaveVex.Revit.XRAY.API.Models;
using QuaveVex.Revit.XRAY.ScanningEngine;
using Newtonsoft.Json;
using Pipeline.ClientManager.Client;
using Pipeline.Shared.DataTypes.Entities;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Job = Pipeline.Shared.DataTypes.Entities.Job;

namespace QuaveVex.Revit.XRAY.PipelineAPI
{
    static class Pipeline
    {
        /// <summary>
        /// Base address for every request URL, copied from settings by AuthenticatePipeline; until
        /// that runs it is null, and the concatenated URLs then begin with the endpoint path alone.
        /// </summary>
        internal static string PipelineSitePath;
        /// <summary>
        /// Client manager that AuthenticatePipeline creates again on each call; it holds the root
        /// URI and the logon signature, and GetJobFromPipeline reads Signature from it directly.
        /// </summary>
        internal static ResourceClientManager resource;
        /// <summary>
        /// Returns "successful", "InvalidUser" or "InvalidSite", and in every case leaves
        /// CurrentPipelineVersion set, either to the server's version or to "0.0.0".
        /// </summary>
        internal static string AuthenticatePipeline()
        {
            // These two assignments run before the try block, so the path and a new client are in
            // place even if the logon below throws.
            PipelineSitePath = Properties.Settings.Default.PipelineSitePath;
            resource = new ResourceClientManager();
            try
            {
                string user = Properties.Settings.Default.PipelineUser;
                // The password is kept encrypted in settings; it is decrypted and then turned into
                // a plain string because Logon takes a string.
                string pass = Helpers.Utils.Conversion.ToInsecureString(Helpers.Utils.Conversion.DecryptString(Properties.Settings.Default.PipelinePass));

                resource.RootUri = PipelineSitePath;
                LogonResult result = resource.Logon(user, pass);
                resource.Signature = result.Signature;
                // The signature is copied into settings because nearly every other method,
                // GetVersion included, reads it from there; it must be stored before GetVersion
                // runs.
                Properties.Settings.Default.PipelineSignature = resource.Signature;
                // A blank signature skips the version request and marks the version as "0.0.0",
                // yet the method still reports success below.
                if (!string.IsNullOrWhiteSpace(resource.Signature))
                {
                    GetVersion();
                }
                else
                { Properties.Settings.Default.CurrentPipelineVersion = "0.0.0"; }

                // Reached whenever Logon and GetVersion do not throw, whether or not a signature
                // came back.
                return "successful";                
            }
            catch (Exception ex)
            {
                string error_reason = "";
                // The message is lowercased, so "Invalid User" in any casing counts; every other
                // exception, including network errors or a failure inside GetVersion, is reported
                // as InvalidSite.
                if (ex.Message.ToLower() == "invalid user")
                {
                    error_reason = "InvalidUser";
                }

                else
                {
                    error_reason = "InvalidSite";
                }

                // The version is reset on failure so the stored value never stays set from an
                // earlier successful logon.
                Properties.Settings.Default.CurrentPipelineVersion = "0.0.0";
                return error_reason;
            }
        }

        /// <summary>
        /// Fetches a house's comparison groups and turns each into a ComparisonGroupModel whose
        /// Options collection is filled with one option model per server option.
        /// </summary>
        internal static ObservableCollection<ComparisonGroupModel> GetHouseComparisonGroupsFromPipeline(string houseId)
        {
            // This empty collection is only a placeholder; the deserialized result replaces it
            // below.
            var groups = new ObservableCollection<ComparisonGroup>();

            var comparisonGroups = new ObservableCollection<ComparisonGroupModel>();

            var client = new RestClient(PipelineSitePath + "/builderbom/GetComparisonGroups/" + houseId + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            // Every request in this file except GetBIMImportFiles sets the timeout to -1.
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            groups = JsonConvert.DeserializeObject<ObservableCollection<ComparisonGroup>>(response.Content);

            foreach(ComparisonGroup g in groups)
            {
                var comparisonGroup = new ComparisonGroupModel(g);

                foreach (ComparisonGroupOption o in g.Options)
                {
                    var option = new ComparisonGroupOptionModel()
                    {
                        Id = o.Id,
                        Condition = o.Condition,
                        Group = o.Group,
                        Code = o.Code,
                        ParentCGM = g.ImportComparisonGroups_Id
                    };
                    comparisonGroup.Options.Add(option);
                }

                comparisonGroups.Add(comparisonGroup);
            }
            return comparisonGroups;
        }

        /// <summary>
        /// Returns the house's BIM import files that came from the configured quantity source,
        /// filling a blank product Level from its LEVEL parameter; a request with no HTTP response
        /// yields one placeholder entry.
        /// </summary>
        internal static ObservableCollection<BIMImportFile> GetBIMImportFiles(string houseId)
        {
            var files = new ObservableCollection<BIMImportFile>();

            var client = new RestClient(PipelineSitePath + "/builderbom/GetBIMImportFile/" + houseId + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            // RestSharp counts the timeout in milliseconds, so 300000 is five minutes.
            client.Timeout = 300000;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            // With no HTTP response (the five-minute timeout passing, or a failed connection)
            // RestSharp leaves StatusCode at 0, which prints as "0". The caller then gets a single
            // file named "Pipeline timed out" instead of an exception.
            if(response.StatusCode.ToString() == "0")
            {
                var file = new BIMImportFile();
                file.FileName = "Pipeline timed out";
                files.Add(file);
                return files;
            }
            files = JsonConvert.DeserializeObject<ObservableCollection<BIMImportFile>>(response.Content);

            string src = Properties.Settings.Default.QtySrc;
            // The loop walks backwards so that removing an item does not shift items not yet
            // visited. Example: [A(src), B(other), C(other)] — i=2 removes C, i=1 removes B, i=0
            // keeps A.
            for (int i = files.Count() - 1; i >= 0; i--)
            {
                if (files[i].SourceName != src)
                    files.Remove(files[i]);
            }

            //Some software uses LEVEL as a parameter, not property
            foreach(BIMImportFile file in files)
            {
                // Only products with a blank Level and at least one parameter are searched, so a
                // Level already sent by the server is never overwritten.
                foreach(BIMImportProduct product in file.BIMImport.Products)
                {
                    if(string.IsNullOrWhiteSpace(product.Level) && product.Parameters.Count() > 0)
                    {
                        foreach(BIMImportParameter param in product.Parameters)
                        {
                            // The match is exact and case-sensitive, and only the first LEVEL
                            // parameter is used; this reads back the parameter that
                            // ConvertProductsToPipeline writes.
                            if(param.Name == "LEVEL")
                            {
                                product.Level = param.Value;
                                break;
                            }
                        }
                    }
                }
            }    
            return files;
        }

        /// <summary>
        /// Fetches the preview for one import id; the new object created first is replaced by the
        /// deserialized body.
        /// </summary>
        internal static BIMImportPreview GetBIMImportPreview (string importId)
        {
            BIMImportPreview preview = new BIMImportPreview();
            var client = new RestClient(PipelineSitePath + "/builderbom/GetBIMImportPreview/" + importId 
                                        + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            preview = JsonConvert.DeserializeObject<BIMImportPreview>(response.Content);

            return preview;
        }

        /// <summary>
        /// Reads a single integer from the service; int.Parse throws FormatException when the body
        /// is empty or not a plain number.
        /// </summary>
        internal static int GetDeltaAsBuiltMaximumLevelComparison ()
        {
            var level = 0;
            var client = new RestClient(PipelineSitePath + "/builderbom/GetDeltaAsBuiltMaximumLevelComparison"
                                        +"?Signature="
                                        + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            IRestResponse response = client.Execute(request);
            level = int.Parse(response.Content);

            return level;
        }

        /// <summary>
        /// Sends the house id in the path and the group id in a JSON body. For example, group id 42
        /// produces {"ImportComparisonGroups_Id":"42"} with CR-LF and tab whitespace.
        /// </summary>
        internal static void DeleteComparisonGroup(string houseId, string compGroupId)
        {
            var client = new RestClient(PipelineSitePath + "/builderbom/DeleteImportComparisonGroup/" + houseId
                                        + "?Signature="
                                        + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            var body = "{\r\n\t\"ImportComparisonGroups_Id\":\"" + compGroupId + "\"\r\n}";
            request.AddParameter("application/json; charset=utf-8", body, ParameterType.RequestBody);
            // The response is not examined, so the method gives the caller no outcome.
            IRestResponse response = client.Execute(request);
        }

        internal static bool DeleteBIMImportById(string BIMImportId)
        {
            var client = new RestClient(PipelineSitePath + "/builderbom/DeleteBIMImportById/" + BIMImportId + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            
            // Convert.ToBoolean accepts "true" or "false" in any casing, returns false for a null
            // body and throws FormatException for any other text.
            bool result = Convert.ToBoolean(response.Content);

            return result;
        }

        /// <summary>
        /// Posts the whole import serialized as JSON and returns true only when the body is exactly
        /// "true". For example, "True" or a quoted "\"true\"" both give false.
        /// </summary>
        internal static bool SendProductsToPipeline(BIMImport import)
        {
            var client = new RestClient(PipelineSitePath + "/builderbom/ImportBIMQuantities?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            string body = JsonConvert.SerializeObject(import);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            string result = response.Content;
            if (result == "true")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static String SetHouseComparisonGroupToPipeline(ComparisonGroupModel comparisonGroupModel)
        {
            //Convert ComparisonGroupModel to ComparisonGroup
            ComparisonGroup group = new ComparisonGroup()
            {
                Houses_Id = comparisonGroupModel.HouseId,
                ImportComparisonGroups_Id = comparisonGroupModel.Id,
                ImportComparisonGroups_CompareTo = comparisonGroupModel.CompareToId,
                ImportComparisonGroups_Condition = comparisonGroupModel.Condition,
                Options_Id = comparisonGroupModel.OptionsId
            };
            // Each option goes to the server with Id 0, whatever Id the option model holds.
            group.Options = new List<ComparisonGroupOption>();
            foreach (ComparisonGroupOptionModel o in comparisonGroupModel.Options)
            {
                ComparisonGroupOption opt = new ComparisonGroupOption()
                {
                    Code = o.Code,
                    Condition = o.Condition,
                    Group = o.Group,
                    Id = 0,
                };
                group.Options.Add(opt);
            }

            // The house id goes both into the URL path and into the body's Houses_Id.
            var queryId = comparisonGroupModel.HouseId;
            var client = new RestClient(PipelineSitePath + "/builderbom/AddUpdateComparisonGroup/" + queryId
                                        +"?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            var body = JsonConvert.SerializeObject(group);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            // The raw response body is returned to the caller unparsed and unchecked.
            IRestResponse response = client.Execute(request);
            var result = response.Content;
            return result;
        }

        /// <summary>
        /// Posts the comparison data as JSON and hands back the response body as it came, leaving
        /// its meaning to the caller.
        /// </summary>
        internal static string InitiateComparisonInPipeline(BIMImportCalculateComparisonData import)
        {
            var client = new RestClient(PipelineSitePath + "/builderbom/InitiateComparison?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            string body = JsonConvert.SerializeObject(import);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            string result = response.Content;
            return result;
        }

        /// <summary>
        /// Returns every house the service lists, deserialized straight from the body.
        /// </summary>
        internal static ObservableCollection<House> GetAllHousesFromPipeline()
        {
            var houses = new ObservableCollection<House>();

            var client = new RestClient(PipelineSitePath + "/houses/GetAllHouses?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            houses = JsonConvert.DeserializeObject<ObservableCollection<House>>(response.Content);
            return houses;
        }

        /// <summary>
        /// Combines two lists for one house into a single collection, house options first and
        /// elevations after. For example, 3 options and 2 elevations give 5 items, and the
        /// elevations start at index 3.
        /// </summary>
        internal static ObservableCollection<StructuralHouseOption> GetStructuralHouseOptions(string houseId)
        {
            var options = new ObservableCollection<StructuralHouseOption>();
            var modifications = new ObservableCollection<StructuralHouseOption>();
            var combinedModifications = new ObservableCollection<StructuralHouseOption>();

            var client = new RestClient(PipelineSitePath + "/houses/GetHouseOptions/" + houseId + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            options = JsonConvert.DeserializeObject<ObservableCollection<StructuralHouseOption>>(response.Content);

            // The elevations request is sent without the JSON headers that the options request
            // adds.
            var client1 = new RestClient(PipelineSitePath + "/houses/GetHouseElevations/" + houseId + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client1.Timeout = -1;
            var request1 = new RestRequest(Method.GET);
            IRestResponse response1 = client1.Execute(request1);
            modifications = JsonConvert.DeserializeObject<ObservableCollection<StructuralHouseOption>>(response1.Content);

            foreach (StructuralHouseOption o in options)
            {
                combinedModifications.Add(o);
            }

            foreach (StructuralHouseOption m in modifications)
            {
                combinedModifications.Add(m);
            }

            return combinedModifications;
        }

        /// <summary>
        /// Requests the job whose id in the path is the fixed value 1340, writes the raw body to
        /// the console and returns that job's Number as text. It needs resource to be set, and so
        /// AuthenticatePipeline to have run.
        /// </summary>
        internal static string GetJobFromPipeline()
        {
            string jobPipelineId = "";

            var client = new RestClient(PipelineSitePath + "/jobs/GetJobById/" 
                                       + 1340 + "?Signature=" + resource.Signature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            Job job = JsonConvert.DeserializeObject<Job>(response.Content);
            jobPipelineId = job.Number.ToString();

            return jobPipelineId;
        }

        /// <summary>
        /// Lists the jobs for the user name stored in settings, which is placed in the URL path.
        /// </summary>
        internal static ObservableCollection<Job> GetAllJobsFromPipeline()
        {
            ObservableCollection<Job> jobs = new ObservableCollection<Job>();

            var client = new RestClient(PipelineSitePath + "/jobs/GetAllJob/" + Properties.Settings.Default.PipelineUser
                                        + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            jobs = JsonConvert.DeserializeObject<ObservableCollection<Job>>(response.Content);
            return jobs;
        }

        /// <summary>
        /// Same as GetAllJobsFromPipeline, but for active jobs only, and it also writes the raw
        /// body to the console.
        /// </summary>
        internal static ObservableCollection<Job> GetAllActiveJobsFromPipeline()
        {
            ObservableCollection<Job> jobs = new ObservableCollection<Job>();

            var client = new RestClient(PipelineSitePath + "/jobs/GetAllActiveJobs/" + Properties.Settings.Default.PipelineUser
                                        + "?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            Console.WriteLine(response.Content);
            jobs = JsonConvert.DeserializeObject<ObservableCollection<Job>>(response.Content);
            return jobs;
        }

        /// <summary>
        /// Stores the server's version in settings. The body is a JSON string literal, so
        /// deserializing it as a string strips the surrounding quotes.
        /// </summary>
        internal static void GetVersion()
        {
            string pipelineVersion;
            var client = new RestClient(PipelineSitePath + "/General/GetVersion?Signature=" + Properties.Settings.Default.PipelineSignature);
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json; charset=utf-8");
            request.AddHeader("Accept", "application/json");
            IRestResponse response = client.Execute(request);
            pipelineVersion = JsonConvert.DeserializeObject<string>(response.Content);
            Properties.Settings.Default.CurrentPipelineVersion = pipelineVersion;
        }

        #region converts BIM Element Collector to Product List
        /// <summary>
        /// Maps each product in the collector's FullProducts to a BIMImportProduct, keeping its
        /// unique ids as element ids and writing its level both to Level and, when not blank, to a
        /// LEVEL parameter.
        /// </summary>
        internal static List<BIMImportProduct> ConvertProductsToPipeline(ElementCollector ec)
        {
            List<BIMImportProduct> products = new List<BIMImportProduct>();

            foreach (QuaveVex.Revit.XRAY.Business.Product product in ec.FullProducts)
            {
                BIMImportProduct bimProduct = new BIMImportProduct();
                bimProduct.Name = product.Name;
                bimProduct.Description = product.Desc;
                // The product's ParameterValue is used as the level; GetBIMImportFiles later reads
                // the LEVEL parameter written below when Level comes back blank.
                bimProduct.Level = product.ParameterValue;
                bimProduct.SKU = product.SKU;
                bimProduct.Unit = product.Unit;
                bimProduct.Quantity = Convert.ToDecimal(product.Quantity);
                bimProduct.Use = product.Use;
                bimProduct.Phase = product.Phase;
                bimProduct.Style = product.Style;
                bimProduct.ElementIds = new List<BIMImportProductElementIds>();

                foreach (string id in product.UniqueIds)
                {
                    BIMImportProductElementIds elementId = new BIMImportProductElementIds()
                    {
                        Value = id
                    };
                    bimProduct.ElementIds.Add(elementId);
                }

                // Config and Option are left null on every product; configurations and options are
                // sent at import level instead.
                bimProduct.Config = null;
                bimProduct.Option = null;
                if (!string.IsNullOrWhiteSpace(bimProduct.Level))
                {
                    bimProduct.Parameters = new List<BIMImportParameter>();
                    var level = new BIMImportParameter();
                    level.Name = "LEVEL";
                    level.Value = bimProduct.Level;
                    bimProduct.Parameters.Add(level);
                }
                else
                {
                    // Products without a level carry no parameter list at all rather than an empty
                    // one.
                    bimProduct.Parameters = null;
                }
                products.Add(bimProduct);
            }

            return products;
        }
        #endregion

        #region starts a BIM Import in SQL or via API Call
        /// <summary>
        /// Builds an import from the collector, configuration and export type, then posts it and
        /// returns whether the service answered "true".
        /// </summary>
        internal static bool CreateBIMImportToPipeline(ElementCollector _ec, string _assetType, string _assetName, string _assetNumber, int _assetID, Configuration _config, string _exportType)
        {
            var import = new BIMImport();

            import.AssetType = _assetType;
            import.AssetName = _assetName;
            import.AssetNumber = _assetNumber;
            import.ImportSourceType = "API_Call";

            import.SourceName = Properties.Settings.Default.QtySrc;

            // Asset type "Job" sets "Job Start", but a matching export type below overrides it.
            // For example, "Job" with "As Built" ends as "As Built", while a non-Job asset with an
            // unlisted export type leaves ImportType unset.
            if (_assetType == "Job")
            {
                import.ImportType = "Job Start";
            }
            if (_exportType == "PlusMinus")
            {
                import.ImportType = "Pre-Import Modification";
            }
            else if (_exportType == "As Built")
            {
                import.ImportType = "As Built";
            }
            else if (_exportType == "No Modifications")
            {
                import.ImportType = "No Modifications";
            }

            import.Configs = new List<BIMImportConfig>();
            // A configuration entry is added only when it has a non-blank name; its options are
            // copied into it with Name set to the option code.
            if (!string.IsNullOrWhiteSpace(_config.name))
            {
                BIMImportConfig config = new BIMImportConfig()
                {
                    Code = _config.code,
                    Description = _config.description,
                    Name = _config.name
                };
                config.Options = new List<BIMImportOption>();
                foreach (OptionInformation opt in _config.options)
                {
                    BIMImportOption option = new BIMImportOption()
                    {
                        Code = opt.code,
                        Name = opt.code,
                        Description = opt.description
                    };
                    config.Options.Add(option);
                }
                import.Configs.Add(config);
            }

            import.Options = new List<BIMImportOption>();
            // The same options are also copied to import level whether or not the configuration
            // was added above.
            foreach (OptionInformation optionInfo in _config.options)
            {
                BIMImportOption option = new BIMImportOption()
                {
                    Code = optionInfo.code,
                    Name = optionInfo.code,
                    Description = optionInfo.description
                };
                import.Options.Add(option);
            }
            // For "No Modifications" imports a "BASE" option, with only its name set, is added
            // after the configuration's options.
            if (import.ImportType == "No Modifications")
            {
                BIMImportOption baseOption = new BIMImportOption()
                {
                    Name = "BASE"
                };
                import.Options.Add(baseOption);
            }

            import.Products = ConvertProductsToPipeline(_ec);

            // The result is whatever SendProductsToPipeline returns, so only an exact "true" from
            // the service counts as success.
            bool insertResult = SendProductsToPipeline(import);

            return insertResult;
        }

        /// <summary>
        /// Builds the same import as CreateBIMImportToPipeline, apart from the BASE option, and
        /// writes it to local SQL as one import row, then config rows with their options, then
        /// product rows with their element ids.
        /// </summary>
        internal static bool CreateBIMImportToLocal(ElementCollector _ec, string _assetType, string _assetName, string _assetNumber, int _assetID, Configuration _config, string _exportType)
        {
            var import = new BIMImport();

            import.AssetType = _assetType;
            import.AssetName = _assetName;
            import.AssetNumber = _assetNumber;
            import.ImportSourceType = "API_Call";

            import.SourceName = Properties.Settings.Default.QtySrc;

            // These integer codes go to InsertBIMImport unchanged. asset_type_id becomes 2 for
            // asset type "Job" and stays 1 otherwise. import_type_id becomes 1 for "PlusMinus" and 8
            // for "No Modifications", and stays 4 for anything else.
            int asset_type_id = 1;
            // Passed unchanged to InsertBIMImport along with the other codes.
            int source_type_id = 2;
            int import_type_id = 4;
            int source_types_id = 2;  //2 = BIM

            if (_assetType == "Job")
            {
                import.ImportType = "Job Start";
                asset_type_id = 2;
            }
            if (_exportType == "PlusMinus")
            {
                import.ImportType = "Pre-Import Modification";
                import_type_id = 1;
            }
            else if (_exportType == "As Built")
            {
                import.ImportType = "As Built";
            }
            else if (_exportType == "No Modifications")
            {
                import.ImportType = "No Modifications";
                import_type_id = 8;
            }

            import.Configs = new List<BIMImportConfig>();
            // The SQL record name is built from import.Configs[0].Name, so this path needs a
            // non-blank configuration name to have a first entry.
            if (!string.IsNullOrWhiteSpace(_config.name))
            {
                BIMImportConfig config = new BIMImportConfig()
                {
                    Code = _config.code,
                    Description = _config.description,
                    Name = _config.name
                };
                config.Options = new List<BIMImportOption>();
                foreach (OptionInformation opt in _config.options)
                {
                    BIMImportOption option = new BIMImportOption()
                    {
                        Code = opt.code,
                        Name = opt.code,
                        Description = opt.description
                    };
                    config.Options.Add(option);
                }
                import.Configs.Add(config);
            }

            import.Options = new List<BIMImportOption>();
            foreach (OptionInformation optionInfo in _config.options)
            {
                BIMImportOption option = new BIMImportOption()
                {
                    Code = optionInfo.code,
                    Name = optionInfo.code,
                    Description = optionInfo.description
                };
                import.Options.Add(option);
            }

            import.Products = ConvertProductsToPipeline(_ec);

            // Start saving to SQL
            int import_id = DataAccess.BIMImportManager.InsertBIMImport(asset_type_id, source_type_id, import_type_id, _assetID, import.Configs[0].Name
                                                                        + "-" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(),
                                                                        DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString(),
                                                                        source_types_id.ToString());

            // Holds the id of the most recently inserted config row; every product row below
            // receives it, and it stays 0 when no config was added.
            int config_id = 0;
            foreach (BIMImportConfig config in import.Configs)
            {
                // The new config id is needed right away, because each of this config's option
                // rows is linked to it.
                config_id = DataAccess.BIMImportConfigManager.InsertBIMImportConfig(import_id, config.Name, config.Code, config.Description);
                if (config.Options.Count > 0)
                {
                    foreach (BIMImportOption o in config.Options)
                    {
                        // Option rows are written with the import id and the config id just
                        // returned, plus the fixed values "0" and "".
                        DataAccess.BIMImportOptionManager.InsertBIMImportOption(import_id, o.Name, o.Abbreviation, o.Code, o.Condition, config_id, "0", "");
                    }
                }
            }

            int product_id = 0;
            foreach (BIMImportProduct product in import.Products)
            {
                // Each product row is linked to the import and to the last config id; the returned
                // product id then keys its element id rows.
                product_id = DataAccess.BIMImportProductManager.InsertBIMImportProduct(import_id, product.Name, product.Description, product.Level, product.SKU, product.Unit, product.Quantity,
                                                                                      product.Use, product.Phase, product.Style, config_id, 0, product.Manufacturer);
                // ElementIds is always a list here because ConvertProductsToPipeline creates one
                // for every product, so this count check does not need a null test.
                if (product.ElementIds.Count > 0)
                {
                    foreach (BIMImportProductElementIds Id in product.ElementIds)
                    {
                        DataAccess.BIMImportProductElementIdsManager.InsertBIMImportElementIds(product_id, Id.Value);
                    }
                }
            }
            // Reaching this line means every insert completed without throwing; an exception from
            // any insert leaves the method before it returns.
            bool insertResult = true;
            return insertResult;
        }

        #endregion
    }
}
