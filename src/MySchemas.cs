using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace QuaveVex.Revit.XRAY
{
    /// <summary>
    /// The extensible-storage schemas X-RAY keeps on the project information element. Each method
    /// returns the schema already in memory, or builds it the first time it is asked for.
    /// </summary>
    internal static class MySchemas
    {
        // The Pipeline house or job linked to the project (Settings: link / unlink Pipeline asset).
        private static readonly Guid PipelineAssetGuid = new Guid("B3DD2B71-7E09-4D08-A118-552ADB3BDC16");
        // The project's option methods: a list of ProjectOptionMethod entities in the field "Methods".
        private static readonly Guid ProjectOptionMethodsGuid = new Guid("FA938C12-47B8-4AE5-94BA-E237F14B1420");
        // One option method: its name ("LotSpec" or "RDO") and whether it is checked.
        private static readonly Guid ProjectOptionMethodGuid = new Guid("121B8768-CB68-4862-80D0-4D4D6553E247");

        public static Schema PipelineAssetSchema()
        {
            Schema schema = Schema.Lookup(PipelineAssetGuid);
            if (schema != null) return schema;

            SchemaBuilder schemaBuilder = new SchemaBuilder(PipelineAssetGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetSchemaName("PipelineAsset");
            schemaBuilder.AddSimpleField("PipelineAssetType", typeof(string));
            schemaBuilder.AddSimpleField("PipelineAssetID", typeof(int));
            schemaBuilder.AddSimpleField("PipelineAssetCode", typeof(string));
            schemaBuilder.AddSimpleField("PipelineAssetName", typeof(string));
            return schemaBuilder.Finish();
        }

        public static Schema ProjectOptionMethodsSchema()
        {
            Schema schema = Schema.Lookup(ProjectOptionMethodsGuid);
            if (schema != null) return schema;

            // The sub-schema of the "Methods" entries must exist first.
            ProjectOptionMethodSchema();

            SchemaBuilder schemaBuilder = new SchemaBuilder(ProjectOptionMethodsGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetSchemaName("ProjectOptionMethods");
            FieldBuilder fieldBuilder = schemaBuilder.AddArrayField("Methods", typeof(Entity));
            fieldBuilder.SetSubSchemaGUID(ProjectOptionMethodGuid);
            return schemaBuilder.Finish();
        }

        public static Schema ProjectOptionMethodSchema()
        {
            Schema schema = Schema.Lookup(ProjectOptionMethodGuid);
            if (schema != null) return schema;

            SchemaBuilder schemaBuilder = new SchemaBuilder(ProjectOptionMethodGuid);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetSchemaName("ProjectOptionMethod");
            schemaBuilder.AddSimpleField("OptionMethodName", typeof(string));
            schemaBuilder.AddSimpleField("IsChecked", typeof(bool));
            return schemaBuilder.Finish();
        }
    }
}
