/*
 * Static helpers that read Pipeline house, job and community identifiers from a Revit document's
 * project information, build timestamped XML file names, store the SQLite database path, and adapt
 * products and options into the as-built house XML model. The readers try the stored Pipeline
 * asset entity first and fall back to named project parameters. They swallow every exception, so
 * callers get a default, empty or "----" for the job code, instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using QuaveVex.Revit.XRAY.API.Models;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.Properties;

namespace QuaveVex.Revit.XRAY.API;

public static class Utils
{
    #region Get
    public static string getHouseCodeFromProject(Document doc)
    {
        var housecode = "";
        try
        {
            // Indexing [0] throws when the collector finds no project information element; the
            // outer catch then leaves the result empty.
            var projInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList();
            var element = projInfo[0];
            try
            {
                // Any exception from reading the stored entity drops to the named-parameter
                // fallback below.
                var entity = element.GetEntity(MySchemas.PipelineAssetSchema());
                housecode = entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"));
            }
            catch
            {
                // The indexer throws when no parameter of that name exists; that exception reaches
                // the outer catch, so the result stays empty.
                housecode = doc.ProjectInformation.ParametersMap["Pipeline House Code"].AsString();
            }
         }
        catch { }
        return housecode;
    }

    public static string getHouseNameFromProject(Document doc)
    {
        var housename = "";
        try
        {
            var projInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList();
            var element = projInfo[0];
            try
            {
                var entity = element.GetEntity(MySchemas.PipelineAssetSchema());
                housename = entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetName"));
            }
            catch
            {
                housename = doc.ProjectInformation.ParametersMap["Pipeline House Name"].AsString();
            }
          
        }
        catch{ }
        return housename;
    }

    /// <summary>
    /// Unlike the other readers, an outer failure yields "----" rather than an empty string. Such a
    /// failure is either a missing project information element or a missing Pipeline Job Code
    /// parameter in the fallback.
    /// </summary>
    public static string getJobCodeFromProject(Document doc)
    {
        var jobcode = "";
        try
        {
            var projInfo = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).ToList();
            var element = projInfo[0];
            try
            {
                var entity = element.GetEntity(MySchemas.PipelineAssetSchema());
                // "PipelineAssetCode" holds the job number only when the linked asset is a job; a
                // linked house keeps its plan number there, so the parameter is read instead.
                jobcode = entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetType")) == "Job"
                    ? entity.Get<string>(MySchemas.PipelineAssetSchema().GetField("PipelineAssetCode"))
                    : doc.ProjectInformation.ParametersMap["Pipeline Job Code"].AsString();
            }
            catch
            {
                jobcode = doc.ProjectInformation.ParametersMap["Pipeline Job Code"].AsString();
            }
         }
        catch { jobcode = "----"; }
        return jobcode;
    }
    
    /// <summary>
    /// Reads only the named parameter, never the stored entity, and returns an empty string when
    /// the lookup throws.
    /// </summary>
    public static string getCommunityCodeFromProject(Document doc)
    {
        var communitycode = "";
        try
        {
            communitycode = doc.ProjectInformation.ParametersMap["Pipeline Community Code"].AsString();
        }
        catch { communitycode = ""; }
        return communitycode;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Builds houseName_yyyy-MM-dd--HH-mm-ss.xml from local time, stripping double quotes after the
    /// illegal-character pass; names built within the same second are identical.
    /// </summary>
    public static string createFileName(string houseName)
    {
        var date = System.DateTime.Now;
        var cdate = date.ToString("yyyy'-'MM'-'dd");
        // Time parts are joined with hyphens because colons are not allowed in Windows file names.
        cdate += "--" + date.ToString("HH'-'mm'-'ss");

        return QuaveVex.Revit.XRAY.Helpers.Utils.Formatting.RemoveIllegalCharacters(houseName).Replace("\"", "") + "_" + cdate + ".xml";
    }
    #endregion

    #region Database

    /// <summary>
    /// Saves the directory into user settings, then rebuilds EasyData's connection string from the
    /// saved value so later database calls open that file.
    /// </summary>
    public static void setDatabasePath(string DatabasePath)
    {
        Settings.Default.SQLiteDbDirectory = DatabasePath;
        Settings.Default.Save();
        EasyData.StrConnection = @"Data Source=" + Settings.Default.SQLiteDbDirectory;
    }

    public static string getDatabasePath() { return Settings.Default.SQLiteDbDirectory; }

    #endregion

    #region Adaptors

    public static class Adaptors
    {
        /// <summary>
        /// Skips null entries and emits one XML product per remaining product in enumeration order;
        /// product_code is always empty and the parameter block carries the product's single
        /// parameter name and value.
        /// </summary>
        public static List<Models.asbuilthouseConfigurationProduct> convertProductTypes(Products arg)
        {
            List<Models.asbuilthouseConfigurationProduct> products = new List<Models.asbuilthouseConfigurationProduct>();

            foreach (Product product in arg)
            {
                if (product != null)
                {
                    // This writes the parameter value into the caller's Product itself, so its
                    // Phase stays changed after the method returns.
                    if (Settings.Default.UseLevelAsPhase) { product.Phase = product.ParameterValue; }

                    products.Add(new asbuilthouseConfigurationProduct
                    {
                        name = product.Name,
                        product_code = "",
                        product_unit = product.Unit,
                        product_qnt = Convert.ToDecimal(product.Quantity),
                        product_description = product.Desc,
                        phase_code = product.Phase,
                        parameters = new asbuilthouseConfigurationProductParameters
                        {
                            parameter = new asbuilthouseConfigurationProductParametersParameter
                            {
                                id = product.ParameterName,
                                value = product.ParameterValue
                            }
                        }
                    });
                }
            }

            return products;
        }

        /// <summary>
        /// Copies each option's code and description in order; a null list throws at the foreach.
        /// </summary>
        public static List<Models.asbuilthouseConfigurationOption> convertOptionNames(List<Models.OptionInformation> options)
        {
            List<Models.asbuilthouseConfigurationOption> configurationOptions = new List<Models.asbuilthouseConfigurationOption>();

            foreach (Models.OptionInformation option in options)
            {
                configurationOptions.Add(new asbuilthouseConfigurationOption
                {
                    code = option.code,
                    description = option.description,
                });
            }
            return configurationOptions;
        }
    }
    #endregion
}
