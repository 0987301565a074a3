/*
 * Tests of the data-access managers against fresh SQLite databases. They cover one table-driven
 * round trip over ten entity kinds, a condition read back with its groups, range group and
 * scanning option, component creation, switching the batch-upload database under a comma-decimal
 * culture, and the behaviour when no database file exists. Most tests start with TestDb.Create,
 * and the managers then read whatever Settings.Default and EasyData.StrConnection point to. Each
 * test sets the paths it relies on, because those values are static and later tests see them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using QuaveVex.Revit.XRAY;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess;
using QuaveVex.Revit.XRAY.Properties;
using Xunit;

namespace XRAY.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// One entity's round trip: its create, the row its manager reads back (found as the
        /// Settings window finds it), a saved change (with an apostrophe), its delete.
        /// </summary>
        class Kit
        {
            /// <summary>
            /// CreateReturnsId tells whether Create gives the new row's id (true) or 1 (false). A
            /// null Lookup means the kind has no lookup by name, and a null Delete means the round
            /// trip stops after the save.
            /// </summary>
            public Func<int> Create; public Func<DataTable> All; public string IdCol, TextCol;
            /// <summary>
            /// SetId either writes the id into the object, so Save targets that row, or, for kinds
            /// whose Create already fills Id, asserts that it matches.
            /// </summary>
            public bool CreateReturnsId; public Func<int> Lookup; public Action<int> SetId;
            public Action Change; public string Changed; public Func<bool> Save, Delete;
        }

        /// <summary>
        /// cmp is the Walls component id, used by the kinds that refer to a component. Any kind not
        /// named in a case, "Range" included, falls to the default branch.
        /// </summary>
        static Kit MakeKit(string kind, int cmp)
        {
            switch (kind)
            {
                // LevelAlias has no Lookup and no Delete, so its round trip ends at the save.
                case "LevelAlias": { var x = new LevelAlias { Name = "Level 1", Alias = "L1" }; return new Kit { Create = x.Create, All = LevelAliasManager.GetAll, IdCol = "LevelAlias_Id", TextCol = "Alias", SetId = i => x.Id = i, Change = () => x.Alias = "Lvl '1'", Changed = "Lvl '1'", Save = x.Save }; }
                case "TypeAlias": { var x = new TypeAlias { Component = cmp, Type = "Basic Wall", Alias = "BW" }; return new Kit { Create = x.Create, All = TypeAliasManager.GetAll, IdCol = "TypeAlias_Id", TextCol = "TypeAlias_Alias", Lookup = () => TypeAliasManager.GetAliasIDByCompAndType(x.Component, x.Type), SetId = i => x.Id = i, Change = () => x.Alias = "Owner's Wall", Changed = "Owner's Wall", Save = x.Save, Delete = x.Delete }; }
                case "ParameterAlias": { var x = new ParameterAlias { Component = cmp, Parameter = "Width", Alias = "W" }; return new Kit { Create = x.Create, All = ParameterAliasManager.GetAll, IdCol = "ParameterAlias_Id", TextCol = "ParameterAlias_Alias", Lookup = () => ParameterAliasManager.GetAliasIDByCompAndType(x.Component, x.Parameter), SetId = i => x.Id = i, Change = () => x.Alias = "Wall's width", Changed = "Wall's width", Save = x.Save, Delete = x.Delete }; }
                case "PipelineParameterAlias": { var x = new PipelineParameterAlias { Component = cmp, Type = "Basic Wall", Alias = "BW", DescriptionAlias = "Wall" }; return new Kit { Create = x.Create, All = PipelineAliasManager.GetAll, IdCol = "PipelineAlias_Id", TextCol = "PipelineAlias_DescriptionAlias", Lookup = () => PipelineAliasManager.GetAliasIDByCompAndType(x.Component, x.Type), SetId = i => x.Id = i, Change = () => x.DescriptionAlias = "8' wall", Changed = "8' wall", Save = x.Save, Delete = x.Delete }; }
                case "RoomAbbreviation": { var x = new RoomAbbreviation { Name = "Master's Bedroom", Abbreviation = "MB" }; return new Kit { Create = x.Create, All = RoomAbbreviationsManager.GetAll, IdCol = "RoomAbbreviations_Id", TextCol = "RoomAbbreviations_Abbreviation", Lookup = () => RoomAbbreviationsManager.GetRoomAbbreviationIDByname(x.Name), SetId = i => x.Id = i, Change = () => x.Abbreviation = "M'B", Changed = "M'B", Save = x.Save, Delete = x.Delete }; }
                // SwingAlias refers to its component through a Component object holding only the
                // id, and it has no Delete.
                case "SwingAlias": { var x = new SwingAlias { Category = new Component { Id = cmp }, Name = "Handing", L = "Left", R = "Right" }; return new Kit { Create = x.Create, All = SwingAliasManager.GetAll, IdCol = "SwingAlias_Id", TextCol = "R", SetId = i => x.Id = i, Change = () => x.R = "Right's", Changed = "Right's", Save = x.Save }; }
                case "ConditionGroup": { var x = new ConditionGroup { Name = "Slab" }; return new Kit { Create = x.Create, All = ConditionGroupsManager.GetAll, IdCol = "ConditionGroups_Id", TextCol = "ConditionGroups_Name", SetId = i => x.Id = i, Change = () => x.Name = "Owner's slab", Changed = "Owner's slab", Save = x.Save, Delete = x.Delete }; }
                // Formula, RangeGroup and Range return the new id from Create and set Id
                // themselves, so SetId only checks it.
                case "Formula": { var x = new Formula { Value = "'Area' * 2" }; return new Kit { Create = x.Create, All = ConditionFormulasManager.GetAll, IdCol = "ConditionFormulas_Id", TextCol = "ConditionFormulas_Formula", CreateReturnsId = true, SetId = i => Assert.Equal(i, x.Id), Change = () => x.Value = "'Length' / 12", Changed = "'Length' / 12", Save = x.Save, Delete = x.Delete }; }
                case "RangeGroup": { var x = new RangeGroup { Name = "Heights", TargetParam = "Height" }; return new Kit { Create = x.Create, All = RangeGroupsManager.GetAll, IdCol = "RangeGroups_Id", TextCol = "RangeGroups_TargetParameter", CreateReturnsId = true, SetId = i => Assert.Equal(i, x.Id), Change = () => x.TargetParam = "Unconnected Height", Changed = "Unconnected Height", Save = x.Save, Delete = x.Delete }; }
                default: { var x = new Range { RangeGroupId = 7, StartValue = "0", EndValue = "8", KMDisplayValue = "LOW" }; return new Kit { Create = x.Create, All = RangesManager.GetAll, IdCol = "Ranges_Id", TextCol = "Ranges_KMDisplayValue", CreateReturnsId = true, SetId = i => Assert.Equal(i, x.Id), Change = () => x.KMDisplayValue = "8' and up", Changed = "8' and up", Save = x.Save, Delete = x.Delete }; }
            }
        }

        [Theory]
        [InlineData("LevelAlias")] [InlineData("TypeAlias")] [InlineData("ParameterAlias")] [InlineData("PipelineParameterAlias")]
        [InlineData("RoomAbbreviation")] [InlineData("SwingAlias")] [InlineData("ConditionGroup")] [InlineData("Formula")]
        [InlineData("RangeGroup")] [InlineData("Range")]
        public void EntityRoundTripsThroughItsManager(string kind)
        {
            TestDb.Create();
            // The component must exist before MakeKit, because MakeKit reads its id;
            // GetComponentId would give 0 otherwise.
            ComponentsManager.CreateComponent("Walls", "OST_Walls");
            Kit k = MakeKit(kind, ComponentsManager.GetComponentId("Walls"));

            int created = k.Create();
            // Assert.Single requires the fresh database to hold exactly the one row just created.
            DataRow row = Assert.Single(k.All().Rows.Cast<DataRow>());
            int id = Convert.ToInt32(row[k.IdCol]);
            Assert.True(id > 0);
            // Example: for Formula, created must equal the row id. For LevelAlias, created must be
            // 1 whatever the id is.
            Assert.Equal(k.CreateReturnsId ? id : 1, created);
            if (k.Lookup != null) Assert.Equal(id, k.Lookup());
            k.SetId(id);

            k.Change();
            Assert.True(k.Save());
            // Single again, so the save must update the row rather than add a second one. The
            // changed text is read from the kind's own column.
            Assert.Equal(k.Changed, Convert.ToString(Assert.Single(k.All().Rows.Cast<DataRow>())[k.TextCol]));

            if (k.Delete == null) return;
            Assert.True(k.Delete());
            Assert.Empty(k.All().Rows);
        }

        /// <summary>
        /// Single throws if no row has the id, or if more than one does.
        /// </summary>
        static DataRow ConditionRow(int id) =>
            ConditionsManager.GetConditions().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["Conditions_Id"]) == id);

        [Fact]
        public void ConditionReadsBackWithItsGroupsRangeGroupAndGrossArea()
        {
            TestDb.Create();
            ComponentsManager.CreateComponent("Walls", "OST_Walls");
            var cmp = new Component(ComponentsManager.GetComponents().Rows[0]);
            // Several fields contain apostrophes, so the insert must handle quotes inside the
            // text.
            var cnd = new Condition { Component = cmp, Active = 1, Value = "Type = Owner's Wall", Name = "KM-1", Desc = "Wall's face", Quantity = "'Area' * 2", Unit = "SF", DescSrc = 1 };
            int id = cnd.Create();
            Assert.Equal(id, cnd.Id);

            // Read back as the Condition Browser does; no group gives the shared "Unassigned" group.
            DataRow row = ConditionRow(id);
            // The conditions row also carries the component's columns, which is why the Component
            // is built from the same row.
            var back = new Condition(row) { Component = new Component(row) };
            // The tuple compares all seven fields in one assert.
            Assert.Equal(("Type = Owner's Wall", "KM-1", "Wall's face", "'Area' * 2", "SF", 1, 1), (back.Value, back.Name, back.Desc, back.Quantity, back.Unit, back.Active, back.DescSrc));
            Assert.Equal(("Walls", "OST_Walls"), (back.Component.Name, back.Component.BuiltInCategory));
            Assert.Equal(new ConditionGroup().Id, Assert.Single(back.ConditionGroups).Id);
            Assert.Equal("", back.ConditionGroupAssignment);
            Assert.False(back.UseRangeGroup);

            // The scan's list: the "Report Gross Area" option (id 1) sets UseGrossArea.
            ScanningOptionsManager.MapConditionToScanningOption(1, id);
            // The scanning options are loaded into App.thisApp after the mapping above, so the
            // list built next can see it. thisApp is created only if it is still null.
            App.thisApp = App.thisApp ?? new App();
            App.thisApp.dtScanningOptions = ScanningOptionsManager.GetAllScanningOptions();
            LL_Conditions ll = ConditionsManager.GetActiveConditions_LL("Walls", ConditionsManager.GetActiveConditions());
            // Walls has only this one active condition, so the list has one node and its link is
            // null.
            Assert.Equal(id, ll.condition.Id);
            Assert.True(ll.condition.UseGrossArea);
            Assert.Null(ll.link);

            new ConditionGroup { Name = "Owner's" }.Create();
            int groupId = Convert.ToInt32(ConditionGroupsManager.GetAll().Rows[0]["ConditionGroups_Id"]);
            ConditionGroupsManager.MapConditionToConditionGroup(id, groupId);
            var rg = new RangeGroup { Name = "Heights", TargetParam = "Height" };
            // RangeGroup.Create returns the new id, which is mapped directly.
            RangeGroupsManager.MapConditionToRangeGroup(id, rg.Create());
            back.Active = 0;
            Assert.True(back.Save());

            // Read again with no Component set: the groups, range group and Active come from the
            // stored row alone.
            back = new Condition(ConditionRow(id));
            Assert.Equal(groupId, Assert.Single(back.ConditionGroups).Id);
            Assert.Equal("Owner's", back.ConditionGroupAssignment);
            Assert.True(back.UseRangeGroup);
            Assert.Equal(0, back.Active);
            // Active 0 removes the condition from the active list.
            Assert.Empty(ConditionsManager.GetActiveConditions().Rows);

            // The asserts after the delete check that its group mapping and its scanning-option
            // row go with the condition.
            ConditionsManager.DeleteCondition(id);
            Assert.Empty(ConditionsManager.GetConditions().Rows);
            Assert.Empty(ConditionGroupsManager.GetAssignedConditionGroupsByConditionId(id));
            Assert.Empty(ScanningOptionsManager.GetAllScanningOptions().Rows);
        }

        [Fact]
        public void NewComponentGivesItsIdAndListsItsActiveConditions()
        {
            TestDb.Create();
            // CreateComponent returns the new id, which must match the id found by name.
            int cmpId = ComponentsManager.CreateComponent("Walls", "OST_Walls");
            Assert.Equal(ComponentsManager.GetComponentId("Walls"), cmpId);

            var cmp = new Component(ComponentsManager.GetComponents().Rows[0]);
            int active = new Condition { Component = cmp, Active = 1, Value = "Type = Basic Wall", Name = "KM-1" }.Create();
            new Condition { Component = cmp, Active = 0, Value = "Type = Basic Wall", Name = "KM-2" }.Create();
            // Only Walls exists, and its inactive condition is not listed, so one row is expected.
            // "Doors" matches nothing.
            DataRow row = Assert.Single(ConditionsManager.GetConditions(new List<string> { "Walls", "Doors" }).Rows.Cast<DataRow>());
            Assert.Equal(active, Convert.ToInt32(row["Conditions_Id"]));
        }

        static string BatchDb()
        {
            // Each call builds a new, empty batch database with a unique name.
            string path = Path.Combine(Path.GetTempPath(), "xray-batch-" + Guid.NewGuid().ToString("N") + ".s3db");
            using (var cn = new SQLiteConnection("Data Source=" + path))
            using (var cmd = new SQLiteCommand(File.ReadAllText("PipelineBatchUpload.sql"), cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            return path;
        }

        [Fact]
        public void BatchUploadWritesToTheCurrentPathWithNumericQuantities()
        {
            string first = BatchDb(), second = BatchDb();
            Settings.Default.BatchUploadDBDirectory = first;
            // This check runs while the first path is set.
            Assert.Empty(BIMImportProductManager.GetAll().Rows);

            // The path changes, and the product is written on a machine with a comma decimal separator.
            Settings.Default.BatchUploadDBDirectory = second;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes 12.5 as "12,5". The finally block restores the culture so other tests
            // are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { BIMImportProductManager.InsertBIMImportProduct(1, "GWB", "", "Level 1", "", "SF", 12.5m, "", "", "", 1, 1, ""); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            DataRow row = Assert.Single(BIMImportProductManager.GetAll().Rows.Cast<DataRow>());
            // The value must come back as 12.5, not as 125 or as text.
            Assert.Equal(12.5m, Convert.ToDecimal(row["BIMImportProduct_Quantity"]));
            Settings.Default.BatchUploadDBDirectory = first;
            // The first database is still empty, so the insert went to the path set at the time of
            // the call, not to one read earlier.
            Assert.Empty(BIMImportProductManager.GetAll().Rows);
        }

        [Fact]
        public void NoDatabaseGivesEmptyResultsAndMakesNoFile()
        {
            TestDb.Create();
            string path = Path.Combine(Path.GetTempPath(), "xray-none-" + Guid.NewGuid().ToString("N") + ".s3db");
            // Both the setting and the connection string point to a file that does not exist.
            Settings.Default.SQLiteDbDirectory = path;
            EasyData.StrConnection = "Data Source=" + path;

            Assert.Empty(ConditionsManager.GetConditions().Rows);
            // With no database, Create gives 0 and GetComponentId gives 0, and no exception is
            // thrown.
            Assert.Equal(0, new Formula { Value = "'Area'" }.Create());
            Assert.Equal(0, ComponentsManager.GetComponentId("Walls"));
            // System.Data.SQLite creates a missing file on Open by default, so this asserts that
            // no connection to the path was opened.
            Assert.False(File.Exists(path));
        }
    }
}
