using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.Properties;
using Xunit;
using ApiCollector = QuaveVex.Revit.XRAY.API.ScanningEngine.ElementCollector;

namespace XRAY.Tests
{
    /// <summary>
    /// The scan (public API Collect_AsProducts_Specifically) of a small model through the Revit stand-in, against
    /// conditions in a fresh database. Walls 100 and 102 are "Basic Wall 200" (Length 10.25 and 6.5 ft, type Width 0.5),
    /// wall 101 is "Generic 100" (Length 4); wall 100 may have Brick and Gypsum layers. Door 200 is in the Kitchen (101), door 201 goes from the Hall to the Bath.
    /// </summary>
    public class ScanRulesTests
    {
        static object P(string name, object value, string spec = null) => new { name, value, spec };

        /// <summary>
        /// A wall runs along x from 0 to length in a box 0.5 deep and 8 high, so its Area is length
        /// × 8; for example, 10.25 gives 82.
        /// </summary>
        static object Wall(int id, int type, double length, string fireRating, object[] materials = null) => new
        {
            @class = "Wall", id, type, category = "OST_Walls",
            location = new { curve = new[] { new[] { 0.0, 0, 0 }, new[] { length, 0, 0 } } },
            boundingBox = new { min = new[] { 0.0, 0, 0 }, max = new[] { length, 0.5, 8 } },
            parameters = new[] { P("Length", length, "length"), P("Area", length * 8, "area"), P("Fire Rating", fireRating) },
            materials = materials ?? new object[0],
        };

        static object Room(int id, string name, string number, double area, string abbreviation) => new
        {
            @class = "Room", id, name, number, area, category = "OST_Rooms",
            parameters = new[] { P("Room Abbreviation", abbreviation) },
        };

        /// <summary>
        /// An id of -1 names no room: door 200 sits in room 300, while door 201 has only a from
        /// room and a to room.
        /// </summary>
        static object Door(int id, int room, int from, int to) => new
        {
            @class = "FamilyInstance", id, type = 40, category = "OST_Doors", room, fromRoom = from, toRoom = to,
            location = new { point = new[] { 1.0, 0, 0 } },
        };

        /// <summary>
        /// Writes the elements, plus any passed in more, to a uniquely named temp JSON file with
        /// the unit system. It opens that file as a Document and deletes it right after opening.
        /// </summary>
        static Document Model(bool metric = false, bool materials = false, params object[] more)
        {
            var elements = new object[]
            {
                new { @class = "Level", id = 10, name = "Level 1" },
                new { @class = "Material", id = 20, name = "Brick" },
                new { @class = "Material", id = 21, name = "Gypsum" },
                new { @class = "ElementType", id = 30, name = "Basic Wall 200", category = "OST_Walls", parameters = new[] { P("Width", 0.5, "length"), P("Description", "Brick wall"), P("Type Comments", "Face brick") } },
                new { @class = "ElementType", id = 31, name = "Generic 100", category = "OST_Walls" },
                Wall(100, 30, 10.25, "1 HR", materials ? new object[] { new { id = 20, area = 80.0, volume = 26.0 }, new { id = 21, area = 60.0, volume = 4.0 } } : null),
                Wall(101, 31, 4, ""),
                Wall(102, 30, 6.5, ""),
                Room(300, "Kitchen", "101", 120, "KIT"), Room(301, "Bath", "102", 40, "BA"), Room(302, "Hall", "103", 60, "HL"),
                new { @class = "FamilySymbol", id = 40, name = "Single 36", category = "OST_Doors" },
                Door(200, 300, -1, -1), Door(201, -1, 302, 301),
            }.Concat(more).ToArray();
            string path = Path.Combine(Path.GetTempPath(), "xray-scan-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(new { units = metric ? "Metric" : "Imperial", elements }));
            Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
            File.Delete(path);
            return doc;
        }

        static void Sql(string sql, params object[] values)
        {
            using (var cn = new SQLiteConnection(EasyData.StrConnection))
            using (var cmd = new SQLiteCommand(sql, cn))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A fresh database with the Walls (1) and Doors (2) components and the aliases the rules use.</summary>
        static void Db(int wallRound = 0)
        {
            TestDb.Create();
            // Rounding and phase settings are global, so they are fixed here to keep results
            // independent of earlier tests.
            Settings.Default.GlobalRoundingValue = 2;
            Settings.Default.UseLevelAsPhase = false;
            // Component 1 takes wallRound as its own rounding, which the quantity theory varies.
            Sql("INSERT INTO Components (Components_Id, Components_Type, Components_OST, Components_Round) VALUES (1, 'Walls', 'OST_Walls', @p0), (2, 'Doors', 'OST_Doors', 0)", wallRound);
            // FR and Len let rules and formulas reach Fire Rating and Length by alias.
            Sql("INSERT INTO ParameterAlias (Components_Id, ParameterAlias_Parameter, ParameterAlias_Alias) VALUES (1, 'Fire Rating', 'FR'), (1, 'Length', 'Len')");
            // Any type matching Generic* can be named Partition, which is how wall 101 is
            // selected.
            Sql("INSERT INTO TypeAlias (Components_Id, TypeAlias_SourceType, TypeAlias_Alias) VALUES (1, 'Generic*', 'Partition')");
        }

        /// <summary>
        /// Inserts an active condition with unit EA, an empty parameter filter and DescSrc 0. Name
        /// and qty are stored as written, and the tests put literal names in double quotes and
        /// parameter names in single quotes.
        /// </summary>
        static void Condition(int id, int component, string rule, string name, string qty, int round = 0) =>
            Sql("INSERT INTO Conditions (Conditions_Id, Components_Id, Conditions_Value, Conditions_Name, Conditions_Desc, Conditions_Qty, Conditions_Unit, Conditions_ParameterName, Conditions_ParameterValue, Conditions_Active, Conditions_Round, Conditions_DescSrc) VALUES (@p0, @p1, @p2, @p3, '\"d\"', @p4, 'EA', '', '', 1, @p5, 0)",
                id, component, rule, name, qty, round);

        static List<Product> Scan(Document doc, int component)
        {
            var cmp = new Component(ComponentsManager.GetComponents().Rows.Cast<DataRow>().Single(r => Convert.ToInt32(r["Components_Id"]) == component));
            return new ApiCollector().Collect_AsProducts_Specifically(doc, new List<Component> { cmp }, ApiCollector.OptionSupport.revitDesignOptions, false);
        }

        /// <summary>
        /// Ids are sorted so the check does not depend on collection order; a product with no ids
        /// gives an empty string.
        /// </summary>
        static string Ids(Product p) => string.Join(";", p.UniqueIds.OrderBy(i => i));

        /// <summary>
        /// Metric cases compare in millimetres: wall 100 at 10.25 ft is 3124.2 mm and passes Length
        /// &gt; 3000, while wall 102 at 1981.2 mm does not. Square brackets include the ends 4 and
        /// 6.5, and round brackets exclude them, leaving nothing. FR = 1 h? reaches Fire Rating
        /// through its alias and matches 1 HR regardless of case.
        /// </summary>
        [Theory]
        [InlineData("Type = Basic Wall*", false, "100;102")]
        [InlineData("Type != Basic Wall*", false, "101")]
        [InlineData("Type = Partition", false, "101")]
        [InlineData("Length > 5", false, "100;102")]
        [InlineData("Length < 5", false, "101")]
        [InlineData("Length > 3000", true, "100")]
        [InlineData("Length in [4,6.5]", false, "101;102")]
        [InlineData("Length in (4,6.5)", false, "")]
        [InlineData("Width = 0.5", false, "100;102")]
        [InlineData("Fire Rating = 1 HR", false, "100")]
        [InlineData("FR = 1 h?", false, "100")]
        [InlineData("Length > 8 || Type = Generic*", false, "100;101")]
        [InlineData("Type = Basic Wall* && Length < 8", false, "102")]
        public void RuleSelectsTheWallsItDescribes(string rule, bool metric, string ids)
        {
            Db();
            Condition(1, 1, rule, "\"W\"", "'Length'");
            List<Product> products = Scan(Model(metric), 1);
            // An empty expected string means the rule must yield no product at all.
            if (ids == "") Assert.Empty(products);
            else Assert.Equal(ids, Ids(Assert.Single(products)));
        }

        [Theory]
        [InlineData("Type = Partition", "101")]
        [InlineData("Type != Generic*", "100;102")]
        public void TypeRuleWithSeveralAliasRowsKeepsItsMatch(string rule, string ids)
        {
            Db();
            // A second alias row for the same Generic* pattern must not lose the Partition match
            // or the Generic* exclusion.
            Sql("INSERT INTO TypeAlias (Components_Id, TypeAlias_SourceType, TypeAlias_Alias) VALUES (1, 'Generic*', 'Stud Wall')");
            Condition(1, 1, rule, "\"W\"", "'Length'");
            Assert.Equal(ids, Ids(Assert.Single(Scan(Model(), 1))));
        }

        [Fact]
        public void ParameterAliasResolvedByAnEarlierRowStays()
        {
            Db();
            // The alias F* also matches FR, but the earlier row has already resolved FR to Fire
            // Rating. If FR were taken as Fire Code instead, wall 100 would not be found.
            Sql("INSERT INTO ParameterAlias (Components_Id, ParameterAlias_Parameter, ParameterAlias_Alias) VALUES (1, 'Fire Code', 'F*')");
            Condition(1, 1, "FR = 1 h?", "\"W\"", "'Length'");
            Assert.Equal("100", Ids(Assert.Single(Scan(Model(), 1))));
        }

        [Fact]
        public void UntypedWallWithMaterialsDoesNotStopTheScan()
        {
            Db();
            Condition(1, 1, "Width = 0.5", "\"W\"", "'Length'");
            // Wall 103 has type -1, so it has no Width and is not selected, yet its materials must
            // not stop the scan of the other walls.
            var untyped = Wall(103, -1, 3, "", new object[] { new { id = 20, area = 24.0, volume = 8.0 } });
            Assert.Equal("100;102", Ids(Assert.Single(Scan(Model(materials: true, more: new[] { untyped }), 1))));
        }

        [Theory]
        [InlineData("Fire Rating != 1 HR or Type = Basic Wall*", 100, true)]
        [InlineData("Width != 0.5 or Type = Basic Wall*", 100, true)]
        [InlineData("Fire Rating != 1 HR", 300, true)]
        [InlineData("Fire Rating != 1 HR", 300, false)]
        public void ParsedRuleHoldsWhenAnotherTestFails(string rule, int id, bool newWay)
        {
            // The first two cases fail their first test and pass on the second half of the or.
            // Room 300 has no Fire Rating, and the != test still holds for both values of newWay.
            Document doc = Model();
            string category = id == 300 ? "Rooms" : "Walls";
            Assert.True(QuaveVex.Revit.XRAY.ScanningEngine.Parsing.parseCondition(rule, doc.GetElement(new ElementId(id)), new Autodesk.Revit.UI.UIDocument(doc), category, newWay));
        }

        /// <summary>
        /// Walls 100 and 102 sum to 10.25 + 6.5 = 16.75; adding a Width of 0.5 for each gives
        /// 17.75, and the Len alias doubled gives 33.5. In metric, 16.75 ft × 304.8 = 5105.4 mm. A
        /// condition round of 1 gives 17 and a round of 2 gives 16.8. A component round of 1 with a
        /// condition round of 0 also gives 17.
        /// </summary>
        [Theory]
        [InlineData("'Length'", 0, 0, false, "16.75")]
        [InlineData("'Length' + 'Width'", 0, 0, false, "17.75")]
        [InlineData("'Len' * 2", 0, 0, false, "33.5")]
        [InlineData("'Length'", 0, 0, true, "5105.4")]
        [InlineData("'Length'", 1, 0, false, "17")]
        [InlineData("'Length'", 2, 0, false, "16.8")]
        [InlineData("'Length'", 0, 1, false, "17")]
        public void QuantityIsTheFormulaSummedAndRounded(string qty, int round, int componentRound, bool metric, string expected)
        {
            Db(componentRound);
            Condition(1, 1, "Type = Basic Wall*", "\"W\"", qty, round);
            Assert.Equal(expected, Assert.Single(Scan(Model(metric), 1)).Quantity);
        }

        [Theory]
        [InlineData("Type = Basic Wall*", "'Length'", "LF")]
        [InlineData("Material = Brick", "'Area'", "SF")]
        public void EmptyUnitFollowsTheFormulaToken(string rule, string qty, string unit)
        {
            Db();
            Condition(1, 1, rule, "\"W\"", qty);
            // With the unit cleared, the scan takes it from the formula's token: LF for Length and
            // SF for Area.
            Sql("UPDATE Conditions SET Conditions_Unit = ''");
            Assert.Equal(unit, Assert.Single(Scan(Model(materials: true), 1)).Unit);
        }

        [Fact]
        public void ConditionsSharingAKeyAreSummedIntoOneProduct()
        {
            Db();
            // Both conditions share a name, unit and description, so 10.25 from wall 100 and 4
            // from wall 101 fold into one product of 14.25.
            Condition(1, 1, "Length > 8", "\"W\"", "'Length'");
            Condition(2, 1, "Length < 5", "\"W\"", "'Length'");
            Assert.Equal("14.25", Assert.Single(Scan(Model(), 1)).Quantity);
        }

        [Fact]
        public void ConditionInTwoGroupsGivesItsQuantityOnce()
        {
            Db();
            Condition(1, 1, "Type = Basic Wall*", "\"W\"", "'Length'");
            Sql("INSERT INTO ConditionGroups (ConditionGroups_Id, ConditionGroups_Name) VALUES (1, 'Shell'), (2, 'Interior')");
            // Membership in two groups must not count the condition twice, so the result stays
            // 16.75 and not 33.5.
            Sql("INSERT INTO ConditionsToConditionGroups (Conditions_Id, ConditionGroups_Id) VALUES (1, 1), (1, 2)");
            Assert.Equal("16.75", Assert.Single(Scan(Model(), 1)).Quantity);
        }

        [Fact]
        public void RangeGroupPutsTheRangeKeyInTheName()
        {
            Db();
            // & joins the literal to {RG}, which takes the display value of the range that the
            // element's Length falls in.
            Condition(1, 1, "Type = *", "\"W-\" & {RG}", "'Length'");
            Sql("INSERT INTO RangeGroups (RangeGroups_Id, RangeGroups_Name, RangeGroups_TargetParameter) VALUES (1, 'Lengths', 'Length')");
            Sql("INSERT INTO ConditionsToRangeGroups (Conditions_Id, RangeGroups_Id) VALUES (1, 1)");
            // Lengths 4, 6.5 and 10.25 land in S (0 to 5, end included), M (5 to 8, start
            // included) and L (the row from 8 with end 0).
            Sql("INSERT INTO Ranges (RangeGroups_Id, Ranges_StartValue, Ranges_EndValue, Ranges_StartInclude, Ranges_EndInclude, Ranges_KMDisplayValue) VALUES (1, '0', '5', 0, 1, 'S'), (1, '5', '8', 1, 0, 'M'), (1, '8', '0', 1, 0, 'L')");
            var names = Scan(Model(), 1).OrderBy(p => p.Name).Select(p => p.Name + ":" + Ids(p));
            Assert.Equal(new[] { "W-L:100", "W-M:102", "W-S:101" }, names);
        }

        [Theory]
        [InlineData("Room Name = kitchen", "200")]
        [InlineData("To Room Name = bath*", "201")]
        [InlineData("Room Number = 101", "200")]
        [InlineData("Room Abbreviation = kit", "200")]
        [InlineData("Room Area = 120", "200")]
        public void RoomKeyRuleSelectsTheDoorsOfThatRoom(string rule, string ids)
        {
            Db();
            // Doors are matched through their rooms. Door 200 matches by the Kitchen's name, its
            // number 101, its abbreviation KIT and its area 120, and door 201 by its to room,
            // Bath. The lowercase values show that the match ignores case.
            Condition(1, 2, rule, "\"D\"", "1");
            Assert.Equal(ids, Ids(Assert.Single(Scan(Model(), 2))));
        }

        [Theory]
        [InlineData("Material = Bri*", "'Area'", "80")]
        [InlineData("Material = Brick", "'Volume'", "26")]
        [InlineData("Material = Gypsum", "'Length'", "0.07")]
        [InlineData("Fire Rating = 1 HR", "'Area'", "82")]
        public void MaterialRuleMeasuresTheMaterial(string rule, string qty, string expected)
        {
            Db();
            // Only wall 100 has materials: Brick with area 80 and volume 26, and Gypsum with 60
            // and 4. A Fire Rating rule is not a material rule, so it measures the wall's own
            // Area, 10.25 × 8 = 82.
            Condition(1, 1, rule, "\"M\"", qty);
            Product p = Assert.Single(Scan(Model(materials: true), 1));
            Assert.Equal(expected + ":100", p.Quantity + ":" + Ids(p));
        }

        [Fact]
        public void MaterialAreaIsInProjectUnits()
        {
            Db();
            Condition(1, 1, "Material = Bri*", "\"M\"", "'Area'");
            // 80 square feet of Brick in a metric model is 80 × 0.09290304 = 7.432, which rounds
            // to 7.43 square metres.
            Assert.Equal("7.43", Assert.Single(Scan(Model(metric: true, materials: true), 1)).Quantity);
        }

        [Fact]
        public void MaterialFormulaThatIsNoNumberGivesOne()
        {
            Db();
            Condition(1, 1, "Material = Brick", "\"M\"", "'Fire Rating'");
            // Fire Rating holds text and gives no number, so the quantity falls back to 1.
            Assert.Equal("1", Assert.Single(Scan(Model(materials: true), 1)).Quantity);
        }

        [Theory]
        [InlineData(1, "Brick wall")]
        [InlineData(2, "Face brick")]
        public void MaterialDescriptionComesFromTheWallType(int descSrc, string expected)
        {
            Db();
            Condition(1, 1, "Material = Brick", "\"M\"", "'Area'");
            // DescSrc 1 takes the wall type's Description, and DescSrc 2 takes its Type Comments.
            Sql("UPDATE Conditions SET Conditions_DescSrc = @p0", descSrc);
            Assert.Equal(expected, Assert.Single(Scan(Model(materials: true), 1)).Desc);
        }

        [Fact]
        public void OptionInformationTagsTheProductsInASpace()
        {
            Db();
            Condition(1, 1, "Type = *", "\"W\"", "'Length'");
            // Space 310 has no box. Garage spans x from 5 to 20, which walls 100 (to 10.25) and
            // 102 (to 6.5) reach. Wall 101 ends at 4 and is tagged Main Model.
            Document doc = Model(false, false, new { @class = "Space", id = 310, name = "Unplaced" },
                new { @class = "Space", id = 311, name = "Garage", boundingBox = new { min = new[] { 5.0, 0, 0 }, max = new[] { 20.0, 10, 10 } } });
            // CollectConditionedData is set before collecting, and option information is read
            // after the products exist; each element here stays its own product.
            var engine = new QuaveVex.Revit.XRAY.ScanningEngine.ElementCollector { CollectConditionedData = true };
            engine.CollectTheConditionedData(new Component(ComponentsManager.GetComponents().Select("Components_Id = 1")[0]), doc);
            engine.GetOptionInformation(ref doc);
            Assert.Equal("100:Garage 101:Main Model 102:Garage", string.Join(" ", engine.Products.OrderBy(p => p.UniqueId).Select(p => p.UniqueId + ":" + p.OptionName)));
        }
    }
}
