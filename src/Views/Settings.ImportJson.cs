/*
 * Imports one kind of reference data from a JSON file that the user picks, and adds it to this
 * settings window's collections. The string passed in chooses a branch. Each branch parses the
 * file with Json.NET into a collection and compares each parsed item with the existing list on a
 * few key fields. New items are created and added; matching items are skipped, or the user is
 * asked whether to replace them. Each branch ends with its own Refresh or Load call. Files holding
 * more than one range group or alias first go through a selection dialog, and any exception raised
 * inside the try block ends in one generic error box.
 */
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using Pipeline.ClientManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Window
    {
        /// <summary>
        /// The type string is compared exactly and is case-sensitive. A value that matches no
        /// branch still opens the dialog and reads the file, but then imports nothing and shows no
        /// message.
        /// </summary>
        private void ImportJSONFile(string type)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Browse for X-RAY Reference File";
            dialog.Filter = "JSON files (*.json)|*.json";

            // The dialog opens in the folder that holds the current database file. When
            // DatabasePath is empty, the dialog uses its own default folder.
            if (!string.IsNullOrEmpty(DatabasePath))
            {
                FileInfo fi = new FileInfo(DatabasePath);
                dialog.InitialDirectory = fi.Directory.FullName;
            }

            // Cancelling the dialog makes ShowDialog return false, so the method ends without
            // reading anything.
            if ((bool)dialog.ShowDialog())
            {
                string fileName = dialog.FileName;

                try
                {
                    // The whole file is read up front. A missing or locked file throws here and
                    // lands in the catch block below.
                    var json = File.ReadAllText(fileName);
                    if (type == "Unit")
                    {
                        // Units count as the same when both Format and Name match. Each new unit
                        // is added to UnitsList inside the loop, so a second identical entry later
                        // in the same file is skipped too. For example, a file with [m/Metre,
                        // m/Metre, ft/Foot] creates two units, not three.
                        ObservableCollection<Unit> units = JsonConvert.DeserializeObject<ObservableCollection<Unit>>(json);
                        foreach (Unit unit in units)
                        {
                            var sameUnits = UnitsList.Where(u => unit.Format == u.Format && unit.Name == u.Name);
                            if (sameUnits.Count() == 0)
                            {
                                unit.Create(unit);
                                UnitsList.Add(unit);
                            }
                        }
                        // The units branch finishes with LoadUnits, where the other branches call
                        // a Refresh method.
                        LoadUnits();
                    }
                    else if (type == "Handing")
                    {
                        List<string> errors = new List<string>();
                        // The Error handler records each message and marks the error handled, so
                        // Json.NET carries on past items it cannot read instead of throwing.
                        ObservableCollection<SwingAlias> handings = JsonConvert.DeserializeObject<ObservableCollection<SwingAlias>>(json, new JsonSerializerSettings
                        {
                            Error = (sender, args) =>
                            {
                                errors.Add(args.ErrorContext.Error.Message);
                                args.ErrorContext.Handled = true;
                            }
                        });

                        // Only a recorded error whose message contains "Required" stops the
                        // import. Any other recorded error is ignored, and whatever items parsed
                        // still go ahead.
                        bool showError = false;
                        if (errors.Count > 0)
                        {
                            foreach (string error in errors)
                            {
                                if (error.Contains("Required"))
                                {
                                    showError = true;
                                    break;
                                }
                            }
                        }

                        // An empty file or a blocking error leads to the message in the else
                        // branch. If parsing returned null, reading Count throws, and the catch
                        // block shows the same text.
                        if (!showError && handings.Count > 0)
                        {
                            foreach (SwingAlias handing in handings)
                            {
                                // Handings match on category name, L, R and Name together. A
                                // handing that differs in any one of these is treated as new.
                                var sameHandings = SwingAlias.Where(h => handing.Category.Name == h.Category.Name && handing.L == h.L && handing.R == h.R && handing.Name == h.Name);
                                if (sameHandings.Count() == 0)
                                {
                                    // Create runs before the item joins the SwingAlias collection,
                                    // so an exception in Create leaves the collection unchanged
                                    // for that item.
                                    handing.Create();
                                    SwingAlias.Add(handing);
                                }
                            }
                            RefreshHandingCategories();
                        }
                        else
                        {
                            MessageBox.Show("Unable to import data.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else if (type == "LevelAlias")
                    {
                        // Level aliases count as duplicates only when both Name and Alias match. A
                        // name that comes with a different alias is created as another entry.
                        ObservableCollection<LevelAlias> levelAliasList = JsonConvert.DeserializeObject<ObservableCollection<LevelAlias>>(json);
                        foreach (LevelAlias levelAlias in levelAliasList)
                        {
                            var sameLevelAlias = LevelAliases.Where(la => levelAlias.Name == la.Name && levelAlias.Alias == la.Alias);
                            if (sameLevelAlias.Count() == 0)
                            {
                                levelAlias.Create();
                                LevelAliases.Add(levelAlias);
                            }
                        }
                        RefreshLevelAliases();
                    }
                    else if (type == "ConditionGroups")
                    {
                        // Condition groups match on Name alone, so an imported group with an
                        // existing name is skipped whatever its contents are.
                        ObservableCollection<ConditionGroup> conditionGroups = JsonConvert.DeserializeObject<ObservableCollection<ConditionGroup>>(json);
                        foreach (ConditionGroup conditionGroup in conditionGroups)
                        {
                            var sameConditionGroups = ConditionGroups.Where(cg => conditionGroup.Name == cg.Name);
                            if (sameConditionGroups.Count() == 0)
                            {
                                conditionGroup.Create();
                                ConditionGroups.Add(conditionGroup);
                            }
                        }
                        RefreshConditionGroups();
                        // The condition browser panel on App holds its own view of the groups, so
                        // it is refreshed as well as this window.
                        App.dpConditionBrowser.RefreshConditionGroups();
                    }
                    else if (type == "RangeGroups")
                    {
                        ObservableCollection<RangeGroup> addRangeGroups = new ObservableCollection<RangeGroup>();
                        // addRangeGroups starts empty. If the file holds no groups, nothing is
                        // imported, but RefreshRangeGroups still runs.
                        ObservableCollection<RangeGroup> rangeGroups = JsonConvert.DeserializeObject<ObservableCollection<RangeGroup>>(json);
                        if (rangeGroups.Count > 1)
                        {
                            // The dialog lists only the first group for each Name. For example, a
                            // file with A (TargetParam X), A (TargetParam Y) and B offers A (X)
                            // and B, so A (Y) can never be imported from a file that also holds B
                            // or another group.
                            var groups = rangeGroups.GroupBy(n => n.Name).Select(g => g.First()).ToList();
                            SelectRangeGroups selectRangeGroups = new SelectRangeGroups(groups.ToList());
                            // Cancelling this dialog leaves addRangeGroups empty, so no range
                            // groups are imported.
                            if ((bool)selectRangeGroups.ShowDialog())
                            {
                                foreach (RangeGroup group in selectRangeGroups.RangeGroups)
                                {
                                    // Only groups whose IsChecked flag is true after the dialog
                                    // closes are imported. These are the objects returned by
                                    // selectRangeGroups.RangeGroups.
                                    if (group.IsChecked)
                                        addRangeGroups.Add(group);
                                }
                            }
                        }
                        else if (rangeGroups.Count == 1)
                        {
                            // A file with exactly one group skips the selection dialog and imports
                            // that group directly.
                            addRangeGroups = rangeGroups;
                        }

                        foreach (RangeGroup rangeGroup in addRangeGroups)
                        {
                            // Existing groups match on both TargetParam and Name. This is stricter
                            // than the Name-only grouping used for the dialog.
                            var sameRangeGroups = RangeGroups.Where(rg => rangeGroup.TargetParam == rg.TargetParam && rangeGroup.Name == rg.Name);
                            if (sameRangeGroups.Count() == 0)
                            {
                                // The group is created before its ranges, and each range's
                                // RangeGroupId is read from rangeGroup.Id after Create. Creating
                                // the ranges first would link them to an Id that has not yet been
                                // assigned.
                                rangeGroup.Create();
                                foreach (Range r in rangeGroup.Ranges)
                                {
                                    r.RangeGroupId = rangeGroup.Id;
                                    r.Create();
                                }
                                RangeGroups.Add(rangeGroup);
                            }
                            else
                            {
                                // This prompt is asked once for each clashing group. Importing
                                // three groups that already exist shows three questions.
                                var overwriteRangeGroup = MessageBox.Show("Range Group '" + rangeGroup.Name + "' already exists. Would you like to replace it?", "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (overwriteRangeGroup == MessageBoxResult.Yes)
                                {
                                    // delete existing
                                    var drg = sameRangeGroups.ToList();
                                    // The group deleted is the one matched above on both
                                    // TargetParam and Name; groups of the same name with another
                                    // TargetParam stay.
                                    drg[0].Delete();

                                    // add new one
                                    rangeGroup.Create();
                                    // The replacement group's ranges are created just as for a
                                    // brand-new group. The Id is read after rangeGroup.Create()
                                    // above.
                                    foreach (Range r in rangeGroup.Ranges)
                                    {
                                        r.RangeGroupId = rangeGroup.Id;
                                        r.Create();
                                    }
                                    RangeGroups.Add(rangeGroup);
                                }
                            }
                        }

                        // RefreshRangeGroups runs even when the dialog was cancelled or every
                        // group was skipped.
                        RefreshRangeGroups();
                    }
                    else if (type == "QuantityFormulas")
                    {
                        // Formulas match on Value only, so two formulas that differ only in other
                        // fields count as the same and the import is skipped.
                        ObservableCollection<Formula> formulas = JsonConvert.DeserializeObject<ObservableCollection<Formula>>(json);

                        foreach (Formula formula in formulas)
                        {
                            var sameFormulas = Formulas.Where(f => formula.Value == f.Value);
                            if (sameFormulas.Count() == 0)
                            {
                                formula.Create();
                                Formulas.Add(formula);
                            }
                        }
                        RefreshFormulas();
                    }
                    else if (type == "PipelineAlias")
                    {
                        // addAliases stays empty for an empty file or a cancelled category dialog.
                        // In either case only RefreshPipelineAliases runs.
                        ObservableCollection<PipelineParameterAlias> addAliases = new ObservableCollection<PipelineParameterAlias>();
                        ObservableCollection<PipelineParameterAlias> aliases = JsonConvert.DeserializeObject<ObservableCollection<PipelineParameterAlias>>(json);
                        ObservableCollection<PipelineParameterAlias> filteredAliases;
                        if (aliases.Count > 1)
                        {
                            // For a multi-item file, the user picks categories, and aliases are
                            // kept only for the categories they choose.
                            SelectCategories selectCats = new SelectCategories(Categories.ToList(), "X-RAY Select Categories");
                            if ((bool)selectCats.ShowDialog())
                            {
                                foreach (Component cat in selectCats.Categories)
                                {
                                    // An alias is kept when its Component equals the category's Id
                                    // and that category is checked. An alias whose Component
                                    // matches no listed category is dropped silently.
                                    var catPipelineAliases = aliases.Where(ppa => ppa.Component == cat.Id && cat.IsChecked).ToList();
                                    foreach (var p in catPipelineAliases)
                                        addAliases.Add(p);
                                }
                            }
                        }
                        else if (aliases.Count == 1)
                        {
                            addAliases = aliases;
                        }

                        // create new aliases and collect existing ones whose values differ
                        filteredAliases = new ObservableCollection<PipelineParameterAlias>();
                        foreach (var alias in addAliases)
                        {
                            // An alias matches an existing one when Component and Type are the
                            // same. Only a pair not yet present is created as new.
                            var samePipelineAliases = PipelineAliases.Where(ppa => alias.Component == ppa.Component && alias.Type == ppa.Type);
                            if (samePipelineAliases.Count() == 0)
                            {
                                alias.Create();
                                // After Create, the Id is looked up again by Component and Type.
                                // This way the object added to PipelineAliases carries the Id
                                // found for that pair.
                                alias.Id = PipelineAliasManager.GetAliasIDByCompAndType(alias.Component, alias.Type);
                                PipelineAliases.Add(alias);
                            }
                            else
                            {
                                // An existing alias whose DescriptionAlias and Alias are also
                                // equal is identical, so it is skipped without a prompt. Only
                                // aliases whose values differ are queued for replacement. For
                                // example, the same Component and Type with Alias "W1" against a
                                // stored "W2" is queued.
                                var existingAliases = PipelineAliases.Where(ppa => alias.Component == ppa.Component && alias.Type == ppa.Type && alias.DescriptionAlias == ppa.DescriptionAlias && alias.Alias == ppa.Alias);
                                if (existingAliases.Count() == 0)
                                {
                                    filteredAliases.Add(alias);
                                }
                            }
                        }

                        if (filteredAliases.Count() > 0)
                        {
                            // One question covers every queued alias, and the count is shown in
                            // the text. Answering No leaves every existing value as it was.
                            var overwriteAliases = MessageBox.Show(string.Format("({0}) Pipeline Values already exist. Would you like to replace them?", filteredAliases.Count()), "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (overwriteAliases == MessageBoxResult.Yes)
                            {
                                foreach (var ppa in filteredAliases)
                                {
                                    var existingPPA = PipelineAliases.Where(eppa => eppa.Component == ppa.Component && eppa.Type == ppa.Type).ToList();
                                    // The first stored alias for that Component and Type takes the
                                    // imported Alias and DescriptionAlias and is saved. The
                                    // imported object itself is not added to the list.
                                    existingPPA[0].Alias = ppa.Alias;
                                    existingPPA[0].DescriptionAlias = ppa.DescriptionAlias;
                                    existingPPA[0].Save();
                                }
                            }
                        }

                        RefreshPipelineAliases();
                    }
                    else if (type == "TypeAlias")
                    {
                        ObservableCollection<TypeAlias> addAliases = new ObservableCollection<TypeAlias>();
                        // Type aliases follow the pipeline alias flow. They are chosen by category
                        // for files with more than one item, created when new, and queued for
                        // replacement when they differ.
                        ObservableCollection<TypeAlias> aliases = JsonConvert.DeserializeObject<ObservableCollection<TypeAlias>>(json);
                        ObservableCollection<TypeAlias> filteredAliases;
                        if (aliases.Count > 1)
                        {
                            SelectCategories selectCats = new SelectCategories(Categories.ToList(), "X-RAY Select Categories");
                            if ((bool)selectCats.ShowDialog())
                            {
                                foreach (Component cat in selectCats.Categories)
                                {
                                    var catTypeAliases = aliases.Where(ta => ta.Component == cat.Id && cat.IsChecked).ToList();
                                    foreach (var t in catTypeAliases)
                                        addAliases.Add(t);
                                }
                            }
                        }
                        else if (aliases.Count == 1)
                        {
                            addAliases = aliases;
                        }

                        // create new aliases and collect existing ones whose values differ
                        filteredAliases = new ObservableCollection<TypeAlias>();
                        foreach (var alias in addAliases)
                        {
                            // Type aliases match on Component and Type. The Id is then fetched by
                            // that pair through TypeAliasManager after Create.
                            var sameTypeAliases = TypeAliases.Where(ta => alias.Component == ta.Component && alias.Type == ta.Type);
                            if (sameTypeAliases.Count() == 0)
                            {
                                alias.Create();
                                alias.Id = TypeAliasManager.GetAliasIDByCompAndType(alias.Component, alias.Type);
                                TypeAliases.Add(alias);
                            }
                            else
                            {
                                // Only the Alias value is compared here, so an existing alias with
                                // the same Alias is skipped without a prompt.
                                var existingAliases = TypeAliases.Where(ta => alias.Component == ta.Component && alias.Type == ta.Type && alias.Alias == ta.Alias);
                                if (existingAliases.Count() == 0)
                                {
                                    filteredAliases.Add(alias);
                                }
                            }
                        }

                        // A single prompt covers every queued type alias. Answering Yes copies
                        // only Alias onto the first stored match and saves it.
                        if (filteredAliases.Count() > 0)
                        {
                            var overwriteAliases = MessageBox.Show(string.Format("({0}) Type Aliases already exist. Would you like to replace them?", filteredAliases.Count()), "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (overwriteAliases == MessageBoxResult.Yes)
                            {
                                foreach (var ta in filteredAliases)
                                {
                                    var existingTA = TypeAliases.Where(eta => eta.Component == ta.Component && eta.Type == ta.Type).ToList();
                                    existingTA[0].Alias = ta.Alias;
                                    existingTA[0].Save();
                                }
                            }
                        }

                        RefreshTypeAliases();
                    }
                    else if (type == "ParameterAlias")
                    {
                        ObservableCollection<ParameterAlias> addAliases = new ObservableCollection<ParameterAlias>();
                        // Parameter aliases follow the same flow, but they are keyed by Component
                        // and Parameter instead of Component and Type.
                        ObservableCollection<ParameterAlias> aliases = JsonConvert.DeserializeObject<ObservableCollection<ParameterAlias>>(json);
                        ObservableCollection<ParameterAlias> filteredAliases;
                        if (aliases.Count > 1)
                        {
                            SelectCategories selectCats = new SelectCategories(Categories.ToList(), "X-RAY Select Categories");
                            if ((bool)selectCats.ShowDialog())
                            {
                                foreach (Component cat in selectCats.Categories)
                                {
                                    var catParamAliases = aliases.Where(pa => pa.Component == cat.Id && cat.IsChecked && cat.IsChecked).ToList();
                                    foreach (var p in catParamAliases)
                                        addAliases.Add(p);
                                }
                            }
                        }
                        else if (aliases.Count == 1)
                        {
                            addAliases = aliases;
                        }

                        // create new aliases and collect existing ones whose values differ
                        filteredAliases = new ObservableCollection<ParameterAlias>();
                        foreach (var alias in addAliases)
                        {
                            // A new parameter alias is created, and its Id is then fetched by
                            // passing Parameter as the second argument of GetAliasIDByCompAndType.
                            var sameParamAliases = ParameterAliases.Where(pa => alias.Component == pa.Component && alias.Parameter == pa.Parameter);
                            if (sameParamAliases.Count() == 0)
                            {
                                alias.Create();
                                alias.Id = ParameterAliasManager.GetAliasIDByCompAndType(alias.Component, alias.Parameter);
                                ParameterAliases.Add(alias);
                            }
                            else
                            {
                                // An existing parameter alias with the same Alias is left alone.
                                // One with a different Alias is queued for the replacement prompt.
                                var existingAliases = ParameterAliases.Where(pa => alias.Component == pa.Component && alias.Parameter == pa.Parameter && alias.Alias == pa.Alias);
                                if (existingAliases.Count() == 0)
                                {
                                    filteredAliases.Add(alias);
                                }
                            }
                        }

                        // Answering Yes writes each queued Alias onto the first stored alias for
                        // that Component and Parameter and saves it.
                        if (filteredAliases.Count() > 0)
                        {
                            var overwriteAliases = MessageBox.Show(string.Format("({0}) Parameter Aliases already exist. Would you like to replace them?", filteredAliases.Count()), "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (overwriteAliases == MessageBoxResult.Yes)
                            {
                                foreach (var pa in filteredAliases)
                                {
                                    var existingPA = ParameterAliases.Where(epa => epa.Component == pa.Component && epa.Parameter == pa.Parameter).ToList();
                                    existingPA[0].Alias = pa.Alias;
                                    existingPA[0].Save();
                                }
                            }
                        }

                        RefreshParameterAliases();
                    }
                    else if (type == "RoomAbbreviation")
                    {
                        ObservableCollection<RoomAbbreviation> addRooms = new ObservableCollection<RoomAbbreviation>();
                        // Room abbreviations have no selection step, so every entry in the file is
                        // considered.
                        ObservableCollection<RoomAbbreviation> rooms = JsonConvert.DeserializeObject<ObservableCollection<RoomAbbreviation>>(json);
                        addRooms = rooms;
                        ObservableCollection<RoomAbbreviation> filteredRooms = new ObservableCollection<RoomAbbreviation>();
                        foreach (var room in addRooms)
                        {
                            // Rooms match on Name only. A new name is created, and its Id is then
                            // fetched by name before the room joins the list.
                            var sameRooms = RoomAbbreviations.Where(ra => room.Name == ra.Name);
                            if (sameRooms.Count() == 0)
                            {
                                room.Create();
                                room.Id = RoomAbbreviationsManager.GetRoomAbbreviationIDByname(room.Name);
                                RoomAbbreviations.Add(room);
                            }
                            else
                            {
                                // A room with the same name and the same abbreviation is skipped.
                                // One with the same name but a different abbreviation is queued
                                // for the prompt below.
                                var existingRoomAliases = RoomAbbreviations.Where(ra => room.Name == ra.Name && room.Abbreviation == ra.Abbreviation);
                                if (existingRoomAliases.Count() == 0)
                                {
                                    filteredRooms.Add(room);
                                }
                            }
                        }
                        // One prompt covers every queued room. Answering Yes copies the imported
                        // Abbreviation onto the first room with that Name and saves it.
                        if (filteredRooms.Count() > 0)
                        {
                            var overwriteRooms = MessageBox.Show(string.Format("({0}) Rooms already exist. Would you like to replace them?", filteredRooms.Count()), "X-RAY", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (overwriteRooms == MessageBoxResult.Yes)
                            {
                                foreach (var ra in filteredRooms)
                                {
                                    var existingRA = RoomAbbreviations.Where(era => era.Name == ra.Name).ToList();
                                    existingRA[0].Abbreviation = ra.Abbreviation;
                                    existingRA[0].Save();
                                }
                            }
                        }
                        RefreshRoomAbbreviations();
                    }
                }
                catch
                {
                    // Any exception inside the try block lands here, whether it comes from
                    // reading, parsing, a dialog, Create, Save or a refresh. Items created before
                    // the failure stay created and stay in their collections, and the branch's
                    // refresh call is skipped.
                    MessageBox.Show("Unable to import data.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
