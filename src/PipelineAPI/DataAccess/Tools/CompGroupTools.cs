/*
 * Builds a tree of comparison groups for one house from a collection of option sets, saving most
 * groups to Pipeline as they are created. GenerateComparisonGroups first finds the base option
 * sets, which are those with the smallest OptSels count present. It takes the base option from a
 * required single-select group's default, or asks the user through one or two dialogs. It then
 * creates the base group and grows sub groups level by level from option sets that hold more
 * OptSels. The helper methods build single groups and read the static fields that
 * GenerateComparisonGroups sets at its start, so they depend on that call having run first. Groups
 * whose option or condition cannot be settled are flagged for user attention and counted in the
 * closing message box.
 */
using QuaveVex.Revit.XRAY.LotSpecCommon;
using QuaveVex.Revit.XRAY.Views;
using LotSpec.Common.Models;
using Pipeline.Shared.DataTypes.Entities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools
{
    /// <summary>
    /// All state lives in static fields, so each run overwrites the previous run's house, path and
    /// collections.
    /// </summary>
    internal static class CompGroupTools
    {
        #region Module variables
        /// <summary>
        /// Deepest level allowed. Above 2 the multi-level build runs, and any sub group whose
        /// LevelNum reaches this value gets IsMaxLevel.
        /// </summary>
        private static int pipelineMax;
        /// <summary>
        /// Path handed to the LotSpecCommon lookups that resolve option groups and option sets.
        /// </summary>
        private static string path;
        /// <summary>
        /// House id stamped on every group created in the current run.
        /// </summary>
        private static string houseId;
        /// <summary>
        /// Result list for the run; GenerateComparisonGroups and the helper methods both append
        /// created groups to it directly.
        /// </summary>
        private static ObservableCollection<ComparisonGroupModel> CompGroups;
        /// <summary>
        /// The caller's option sets, assigned as OptionSets of each base group and passed on from
        /// parent to sub group.
        /// </summary>
        private static ObservableCollection<OptSet> OptSets;
        /// <summary>
        /// Options of a multi-option base set other than the chosen base option. Cleared each run,
        /// it decides which base candidates stay and which codes are not treated as new.
        /// </summary>
        private static List<OptSel> baseOptsBeyondBaseOpt = new List<OptSel>();
        /// <summary>
        /// Count of groups needing user review. It is reset each run and raised by both sub group
        /// builders and by the condition pass.
        /// </summary>
        private static int notificationCount;
        /// <summary>
        /// Smallest OptSels count found among the option sets. It is raised by one when the picked
        /// base set holds a single option, and it serves as the starting size and the review
        /// threshold below.
        /// </summary>
        private static int baseOptSetOptCount;
        #endregion
        /// <summary>
        /// Returns CompGroups. When either dialog is not confirmed, it returns the still empty
        /// collection without showing the summary message.
        /// </summary>
        internal static ObservableCollection<ComparisonGroupModel> GenerateComparisonGroups(ObservableCollection<OptSet> _optSets, int _pipelineMax, string _path, string _houseId)
        {
            // Reset the per-run state first, because the fields are static and would otherwise
            // carry counts and exclusions over from the previous run.
            notificationCount = 0;
            pipelineMax = _pipelineMax;
            path = _path;
            houseId = _houseId;
            OptSets = _optSets;
            CompGroups = new ObservableCollection<ComparisonGroupModel>();
            baseOptsBeyondBaseOpt.Clear();

            //Get the base opt set
            //Find the OptSet with only 1 OptSel
            baseOptSetOptCount = 1;
            // optSel and optSet start as fresh instances so the Name checks below can run before
            // anything is chosen. baseOpts collects the base option and, for a multi-option base
            // set, its sibling options.
            List<OptSet> baseOptSetOptions = new List<OptSet>();
            OptSel optSel = new OptSel();
            OptSet optSet = new OptSet();
            List<OptSel> baseOpts = new List<OptSel>();
            bool notBaseFound = true;
            // Raise the count from 1 until some option set has exactly that many OptSels. For
            // example, sets sized 2, 2 and 3 give baseOptSetOptCount 2, with both size-2 sets as
            // the candidates.
            while (notBaseFound)
            {
                baseOptSetOptions = OptSets.Where(os => os.OptSels.Count() == baseOptSetOptCount).ToList();
                if (baseOptSetOptions.Count > 0)
                {
                    notBaseFound = false;
                }
                else
                {
                    baseOptSetOptCount++;
                }
            }

            if (baseOptSetOptCount == 1)//if the base opt set contains 1 opt sel it looks for the default column to get the default
            {
                // Collect the option group of each single-option base set's only OptSel, so a
                // default can be looked up per group.
                ObservableCollection<OptGroup> optGroups = new ObservableCollection<OptGroup>();
                foreach (OptSet os in baseOptSetOptions)
                {
                    OptGroup optGroup = os.OptSels[0].OptGroup;
                    optGroups.Add(optGroup);
                }

                // GroupBy Name with First keeps the first group seen for each name, so a group
                // shared by several base sets is searched once.
                IEnumerable<OptGroup> groups = optGroups.GroupBy(n => n.Name).Select(g => g.First());

                //if the type phase or required in the XRAY tool the grouo options need to me populated
                foreach (OptGroup _optGroup in groups)
                {
                    // Only required, single-select groups are searched. Their OptSels are filled
                    // from LotSpecCommon before scanning, and the first IsDefault option wins.
                    if (_optGroup.RequireSel && !_optGroup.MultiSel)
                    {
                        OptGroup populatedOptGroup = LotSpecCommon.LotSpecCommon.GetOptionGroupOptions(_path, _optGroup);
                        _optGroup.OptSels = populatedOptGroup.OptSels;
                        foreach (OptSel _optSel in _optGroup.OptSels)
                        {
                            if (_optSel.IsDefault)
                            {
                                optSel = _optSel;
                                break;
                            }
                        }
                    }
                    //exit as soon as we find the default
                    if (!string.IsNullOrWhiteSpace(optSel.Name))
                    {
                        break;
                    }
                }
            }

            //If default option is not found we need to ask user to select the base option
            if (string.IsNullOrWhiteSpace(optSel.Name))
            {
                // The dialog lists the base candidate sets; after OK, the first set marked
                // IsSelected becomes optSet.
                PipelineCompGroupBaseGroupSelect baseGroupForm = new PipelineCompGroupBaseGroupSelect(baseOptSetOptions);
                bool? dResult = baseGroupForm.ShowDialog();
                // Any result other than true, including null, ends the run with CompGroups still
                // empty.
                if (dResult == true)
                {
                    foreach (OptSet os in baseGroupForm.OptionSets)
                    {
                        if (os.IsSelected)
                        {
                            optSet = os;
                            break;
                        }
                    }
                }
                else
                {
                    return CompGroups;
                }

                //could also have more than 1 opt sel in the base option set
                //ask user to select the base option
                if (optSet.OptSels.Count > 1)
                {
                    PipelineCompGroupBaseOptSelect baseOptionForm = new PipelineCompGroupBaseOptSelect(optSet);
                    bool? dResultOpt = baseOptionForm.ShowDialog();
                    // The first selected OptSel becomes the base option. Every other option of the
                    // set that differs by Name goes into both baseOpts and baseOptsBeyondBaseOpt.
                    if (dResultOpt == true)
                    {
                        foreach (OptSel os in baseOptionForm.BaseOptSet.OptSels)
                        {
                            if (os.IsSelected)
                            {
                                optSel = os;
                                baseOpts.Add(os);
                                break;
                            }
                        }

                        foreach (OptSel os in optSet.OptSels)
                        {
                            if (os.Name != optSel.Name)
                            {
                                baseOptsBeyondBaseOpt.Add(os);
                                baseOpts.Add(os);
                            }
                        }

                        //remove all of the option sets that CANNOT exist within the comparison groups
                        for (int i = baseOptSetOptions.Count - 1; i >= 0; i--)
                        {
                            // checkIfOptionIsContained returns true when a candidate set lacks one
                            // of the sibling options. Walking backwards lets Remove shift the
                            // later items without any being skipped.
                            if (checkIfOptionIsContained(baseOptsBeyondBaseOpt, baseOptSetOptions[i]))
                            {
                                baseOptSetOptions.Remove(baseOptSetOptions[i]);
                            }
                        }
                    }
                    else
                    {
                        return CompGroups;
                    }
                }
                else
                {
                    // A single-option base set counts as the first level, so later growth starts
                    // one size higher. baseOpts ends with one entry, which selects the single-base
                    // path below.
                    baseOptSetOptCount++;
                    //still need a comparison group for the base option since we are generating More than 1 level
                    optSel = optSet.OptSels[0];
                    baseOpts.Add(optSet.OptSels[0]);
                }
            }

            // Above two levels, one base group is built and every other base candidate becomes its
            // sub group. At two or fewer, each base candidate becomes its own base group.
            if (pipelineMax > 2)
            {
                // When the base option came from a default, optSet was never chosen and baseOpts
                // stays empty. CreateBaseCompGroup then decides from optSet's Name whether to use
                // it or look the set up from optSel, and the growth below takes the else path.
                ComparisonGroupModel cgm = CreateBaseCompGroup(optSel, optSet);
                CompGroups.Add(cgm);

                List<OptSel> processedOpts = new List<OptSel>();
                processedOpts.Add(optSel);

                //create the sub comparison groups
                foreach (OptSet os in baseOptSetOptions)
                {
                    // Skip the set the base group already uses, matched by Code.
                    if (os.Code != cgm.OptSet.Code)
                    {
                        CompGroups.Add(CreateSubCompGroup(cgm, os));
                        //create the unique processed opts
                        List<OptSel> tempOpts = os.OptSels.Where(a => !baseOptsBeyondBaseOpt.Any(x => x.Code == a.Code)).ToList();
                        if (tempOpts.Count == 1)
                        {
                            processedOpts.Add(tempOpts[0]);
                        }
                    }
                }

                //create an observable colleciton that we can loop through
                ObservableCollection<ComparisonGroupModel> cgmColl = new ObservableCollection<ComparisonGroupModel>();
                // Snapshot of the groups so far. The loops below add to CompGroups, and adding to
                // an ObservableCollection while enumerating it makes its enumerator throw.
                foreach (ComparisonGroupModel cgm1 in CompGroups)
                {
                    cgmColl.Add(cgm1);
                }

                //go to the highest label first
                if (baseOpts.Count() == 1)
                {
                    // Single base option path: visit set sizes 2, 3 and so on, and stop at the
                    // first size with no sets at all.
                    bool notDone = true;
                    int optSelCount = 2;
                    while (notDone)
                    {
                        List<OptSet> tempOptSets = OptSets.Where(os => os.OptSels.Count() == optSelCount).ToList();
                        if (tempOptSets.Count() > 0)
                        {
                            foreach (ComparisonGroupModel newCgm in cgmColl)
                            {
                                foreach (OptSet os in tempOptSets)
                                {
                                    //verify the optset contains the base/prev label
                                    var elevCode = newCgm.Option.Name;
                                    // A set belongs under a snapshot group when one of its codes
                                    // equals that group's option name. Pairs attach directly,
                                    // while larger sets go through GetLowestLevelCMG.
                                    var containsElev = os.OptSels.Where(opt => opt.Code == elevCode);
                                    if (containsElev.Count() > 0)
                                    {
                                        if (os.OptSels.Count() == 2)
                                        {
                                            CompGroups.Add(CreateSubCompGroupforSingleBase(newCgm, os));
                                        }
                                        else
                                        {
                                            //look for other folder options
                                            List<OptSel> unprocessedOpts = os.OptSels.Where(opt => opt.Code != elevCode).ToList();
                                            // Count how many of the remaining codes already have a
                                            // direct sub group. Exactly one means the set extends
                                            // that branch; for example, base A with sub group B
                                            // and set {A,B,C} gives 1.
                                            int addedOpts = 0;
                                            foreach (OptSel opt in unprocessedOpts)
                                            {
                                                //verify the optset contains the base/prev label
                                                var subElev = newCgm.SubComparisonGroups.Where(scgm => scgm.Option.Name == opt.Code);
                                                if (subElev.Count() > 0)
                                                {
                                                    addedOpts++;
                                                }
                                            }

                                            //create the subComparison group
                                            if (addedOpts == 1)
                                            {
                                                // Groups created in this loop are not in the
                                                // snapshot, so deeper levels are reached by
                                                // descending through SubComparisonGroups instead.
                                                GetLowestLevelCMG(newCgm, os);
                                            }
                                        }
                                    }
                                }
                            }
                            optSelCount++;
                        }
                        else
                        {
                            notDone = false;
                        }
                    }
                }
                else
                {
                    // Default or multi-option base path: start at the base size rather than at 2.
                    bool notDone = true;
                    int optSelCount = baseOptSetOptCount;
                    while (notDone)
                    {
                        List<OptSet> tempOptSets = OptSets.Where(os => os.OptSels.Count() == optSelCount).ToList();

                        // Only sets whose Name no existing group's OptSet uses are handled. The
                        // loop ends at the first size with no unhandled sets, even if larger sets
                        // exist.
                        List<OptSet> qUnprocessedOptSets = tempOptSets.Where(a => !CompGroups.Any(x => x.OptSet.Name == a.Name)).ToList();

                        if (qUnprocessedOptSets.Count() > 0)
                        {
                            foreach (ComparisonGroupModel newCgm in cgmColl)
                            {
                                // Walk backwards because a handled set is removed from this list
                                // inside the loop.
                                for (int i = qUnprocessedOptSets.Count() - 1; i >= 0; i--)
                                {
                                    List<OptSel> processVerifyOpts = newCgm.OptSet.OptSels.ToList();
                                    //verify the option set contains the base/prev elev
                                    var elevCode = newCgm.Option.Name;
                                    // Exactly one code of the set must match the snapshot group's
                                    // option name.
                                    List<OptSel> verifyElev = qUnprocessedOptSets[i].OptSels.Where(opt => opt.Code == elevCode).ToList();
                                    if (verifyElev.Count == 1)
                                    {
                                        //remove the base option and extract the new options
                                        List<OptSel> unprocessedOpts = qUnprocessedOptSets[i].OptSels.Where(opt => opt.Code != elevCode).ToList();
                                        if (unprocessedOpts.Count() > 0)
                                        {
                                            //need to ensure that the new options exist within a previous comparisonGroupModel
                                            foreach (ComparisonGroupModel cgm2 in CompGroups)
                                            {
                                                //create the sub comparison group
                                                List<OptSel> tempOpts = cgm2.OptSet.OptSels.Where(a => qUnprocessedOptSets[i].OptSels.Any(x => x.Code == a.Code)).ToList();
                                                // The first group whose OptSet shares all but one of
                                                // the set's codes becomes the parent, for example a
                                                // group over {A,B} for set {A,B,C}. This may be a
                                                // different group than the snapshot group being
                                                // visited.
                                                if (tempOpts.Count == qUnprocessedOptSets[i].OptSels.Count - 1)
                                                {
                                                    CompGroups.Add(CreateSubCompGroup(cgm2, qUnprocessedOptSets[i]));
                                                    qUnprocessedOptSets.Remove(qUnprocessedOptSets[i]);
                                                    // Leaving the foreach right after the Add keeps the
                                                    // enumerator of the just-modified CompGroups from
                                                    // being advanced.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            optSelCount++;
                        }
                        else
                        {
                            notDone = false;
                        }
                    }
                }

                // Condition pass: only groups whose OptionName is shared with another group get a
                // condition, which is the first code of a base set found in their OptSet. Each
                // match saves the group again, and a later base set overwrites an earlier one.
                foreach (ComparisonGroupModel cgm2 in CompGroups)
                {
                    IEnumerable<ComparisonGroupModel> tempCGMs = CompGroups.Where(tempCGM => tempCGM.OptionName == cgm2.OptionName);
                    if (tempCGMs.Count() > 1)
                    {
                        foreach (OptSet os in baseOptSetOptions)
                        {
                            List<OptSel> conditionOptions = cgm2.OptSet.OptSels.Where(optsel => os.OptSels[0].Code == optsel.Code).ToList();
                            //set the new condition
                            if (conditionOptions.Count() > 0)
                            {
                                cgm2.Condition = conditionOptions[0].Code;
                                Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(cgm2);
                                // A condition on a set larger than the base size plus one is
                                // flagged for review. For example, base size 1 with set {A,B,C}
                                // gives 3 > 2.
                                if (cgm2.OptSet.OptSels.Count() > baseOptSetOptCount + 1)
                                {
                                    cgm2.IsConditionUserAttention = true;
                                    notificationCount++;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Two-level path: every base candidate gets its own base group from its first
                // OptSel, and only two-option sets containing that option become its sub groups.
                ObservableCollection<ComparisonGroupModel> comparisonGroupModels = new ObservableCollection<ComparisonGroupModel>();
                //create the new parent level comparison groups
                foreach (OptSet os in baseOptSetOptions)
                {
                    ComparisonGroupModel cgm = CreateBaseCompGroup(os.OptSels[0], os);
                    CompGroups.Add(cgm);
                    comparisonGroupModels.Add(cgm);
                }

                //create all of the new comparison groups
                bool notDone = true;
                int optSelCount = 2;
                while (notDone)
                {
                    // Sets with more than two options are scanned but add nothing here. The loop
                    // still stops at the first size with no sets.
                    List<OptSet> tempOptSets = OptSets.Where(os => os.OptSels.Count() == optSelCount).ToList();
                    if (tempOptSets.Count() > 0)
                    {
                        foreach (ComparisonGroupModel cgm in comparisonGroupModels)
                        {
                            foreach (OptSet os in tempOptSets)
                            {
                                //verify the optset contains the base/prev label
                                var elevCode = cgm.Option.Name;
                                var containsElev = os.OptSels.Where(opt => opt.Code == elevCode);
                                if (containsElev.Count() > 0)
                                {
                                    if (os.OptSels.Count() == 2)
                                    {
                                        CompGroups.Add(CreateSubCompGroup(cgm, os));
                                    }
                                }
                            }
                        }
                        optSelCount++;
                    }
                    else
                    {
                        notDone = false;
                    }
                }

                // Same condition pass as above, without the review flag.
                foreach (ComparisonGroupModel cgm2 in CompGroups)
                {
                    IEnumerable<ComparisonGroupModel> tempCGMs = CompGroups.Where(tempCGM => tempCGM.OptionName == cgm2.OptionName);
                    if (tempCGMs.Count() > 1)
                    {
                        foreach (OptSet os in baseOptSetOptions)
                        {
                            List<OptSel> conditionOptions = cgm2.OptSet.OptSels.Where(optsel => os.OptSels[0].Code == optsel.Code).ToList();
                            //set the new condition
                            if (conditionOptions.Count() > 0)
                            {
                                cgm2.Condition = conditionOptions[0].Code;
                                Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(cgm2);
                            }
                        }
                    }
                }
            }


            // The count includes groups flagged for a missing option; these are in CompGroups
            // although they were not saved.
            if (notificationCount > 0)
            {
                MessageBox.Show(string.Format("Comparison group generation has been completed. ( {0} ) Comparisons were created. ( {1} ) items need reviewed for accuracy.", CompGroups.Count.ToString(), notificationCount), "X-RAY", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBox.Show("Comparison group generation has been completed. ( " + CompGroups.Count.ToString() + " ) Comparisons were created.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            return CompGroups;

        }

        /// <summary>
        /// Builds one child of _parentCGM for option set _os. It resolves the matching entry in
        /// OptionSets and takes as its option the single code that _os adds over the parent's set.
        /// It saves the child only when an option was found, and links it under the parent either
        /// way.
        /// </summary>
        internal static ComparisonGroupModel CreateSubCompGroup(ComparisonGroupModel _parentCGM, OptSet _os)
        {
            ComparisonGroupModel newCGM = new ComparisonGroupModel();
            newCGM.HouseId = houseId;
            newCGM.CompareToId = _parentCGM.Id;
            newCGM.CompToOptName = _parentCGM.Option.Name;
            newCGM.ParentCGM = _parentCGM;
            // The return value of GetPipelineOptions is discarded; PipelineOptions is read further
            // down.
            _ = newCGM.GetPipelineOptions();
            newCGM.OptionSets = _parentCGM.OptionSets;
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            // For example, parent level 1 with pipelineMax 2 gives level 2, which is marked as the
            // last level.
            if (newCGM.LevelNum >= pipelineMax)
            {
                newCGM.IsMaxLevel = true;
            }

            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            foreach (OptSel os in _os.OptSels)
            {
                optSels.Add(os);
            }

            // The set is resolved through LotSpecCommon from its OptSels, then replaced by the
            // entry with the same Code in OptionSets, so the selection flag and option model
            // attach to that entry.
            OptSet tempOs = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);
            if (tempOs != null)
            {
                foreach (OptSet os in newCGM.OptionSets)
                {
                    if (os.Code == tempOs.Code)
                    {
                        newCGM.OptSet = os;
                        newCGM.OptSet.IsSelected = true;
                        // The option model takes newCGM.Id as it stands here, before the save
                        // below assigns the returned id.
                        newCGM.Options.Add(new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id });
                        break;
                    }
                }
            }

            //find the new option in the new optionset that doesn't exist in the parent optionset
            List<OptSel> tempOpts = newCGM.OptSet.OptSels.Where(a => !newCGM.ParentCGM.OptSet.OptSels.Any(x => x.Code == a.Code)).ToList();
            // Only a single new code can name the option. Parent {A} with set {A,B} picks pipeline
            // option B, while {A,B,C} adds two codes and leaves the option unset.
            if (tempOpts.Count == 1)
            {
                foreach (StructuralOption opt in newCGM.PipelineOptions)
                {
                    if (opt.Name == tempOpts[0].Code)
                    {
                        if (!string.IsNullOrWhiteSpace(opt.Name))
                        {
                            newCGM.Option = opt;
                            newCGM.OptionName = opt.Name;
                            break;
                        }
                    }
                }
            }

            // Without an option, the group is flagged and counted, stays unchecked and is not
            // saved, so its Id keeps its initial value.
            if (string.IsNullOrWhiteSpace(newCGM.Option.Name))
            {
                newCGM.IsOptionUserAttention = true;
                notificationCount++;
            }

            newCGM.OptionsId = newCGM.Option.Id.ToString();
            newCGM.LevelNum = _parentCGM.LevelNum + 1;

            newCGM.IsChecked = false;
            // The child is attached before saving, so GetLowestLevelCMG can later reach it through
            // SubComparisonGroups.
            _parentCGM.SubComparisonGroups.Add(newCGM);
            if (!newCGM.IsOptionUserAttention)
            {
                // The id returned by the save is what later children store as CompareToId.
                string compId = Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(newCGM);
                newCGM.Id = compId;
                newCGM.IsChecked = true;
            }
            // Marks the caller's set as used even when no option was found.
            _os.IsSelected = true;
            return newCGM;
        }


        /// <summary>
        /// Variant for the single-base path. Instead of diffing against the parent's set, it takes
        /// the first pipeline option present in the new set that GetOption does not trace to the
        /// compare-to option of this group or an ancestor.
        /// </summary>
        internal static ComparisonGroupModel CreateSubCompGroupforSingleBase(ComparisonGroupModel _parentCGM, OptSet _os)
        {
            ComparisonGroupModel newCGM = new ComparisonGroupModel();
            newCGM.HouseId = houseId;
            newCGM.CompareToId = _parentCGM.Id;
            newCGM.CompToOptName = _parentCGM.Option.Name;
            newCGM.ParentCGM = _parentCGM;
            _ = newCGM.GetPipelineOptions();
            newCGM.OptionSets = _parentCGM.OptionSets;
            newCGM.LevelNum = _parentCGM.LevelNum + 1;
            if (newCGM.LevelNum >= pipelineMax)
            {
                newCGM.IsMaxLevel = true;
            }

            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            foreach (OptSel os in _os.OptSels)
            {
                optSels.Add(os);
            }

            OptSet tempOs = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);
            foreach (OptSet os in newCGM.OptionSets)
            {
                if (os.Code == tempOs.Code)
                {
                    newCGM.OptSet = os;
                    newCGM.OptSet.IsSelected = true;
                    newCGM.Options.Add(new ComparisonGroupOptionModel(newCGM.OptSet) { Id = 0, ParentCGM = newCGM.Id });
                    break;
                }
            }

            // For example, with base A, child B over {A,B} and new set {A,B,C}, GetOption returns
            // true for A and for B, so C is chosen. When several codes are free, the order of
            // PipelineOptions decides.
            foreach (StructuralOption opt in newCGM.PipelineOptions)
            {
                var verifyOption = newCGM.OptSet.OptSels.Where(os => os.Code == opt.Name);
                if (verifyOption.Count() > 0)
                {
                    if (GetOption(opt, newCGM) == false)
                    {
                        if (!string.IsNullOrWhiteSpace(opt.Name))
                        {
                            newCGM.Option = opt;
                            newCGM.OptionName = opt.Name;
                            break;
                        }
                    }
                }

            }

            if (string.IsNullOrWhiteSpace(newCGM.Option.Name))
            {
                newCGM.IsOptionUserAttention = true;
                notificationCount++;
            }

            newCGM.OptionsId = newCGM.Option.Id.ToString();
            newCGM.LevelNum = _parentCGM.LevelNum + 1;

            newCGM.IsChecked = false;
            _parentCGM.SubComparisonGroups.Add(newCGM);
            if (!newCGM.IsOptionUserAttention)
            {
                string compId = Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(newCGM);
                newCGM.Id = compId;
                newCGM.IsChecked = true;
            }
            _os.IsSelected = true;
            return newCGM;
        }

        /// <summary>
        /// Descends from _parent through every sub group whose option code is in _optSet. At each
        /// leaf reached whose code appears once in the set, it adds a child built by
        /// CreateSubCompGroupforSingleBase.
        /// </summary>
        internal static void GetLowestLevelCMG(ComparisonGroupModel _parent, OptSet _optSet)
        {
            // this function is used to get the lowest comparison group when we have more than 2 labels in the base OptSet
            foreach (ComparisonGroupModel cgm in _parent.SubComparisonGroups)
            {
                //get lowest cgm that exists within the optset
                var options = _optSet.OptSels.Where(opt => opt.Code == cgm.OptionName);
                // The recursion adds children only to deeper groups, never to the collection being
                // enumerated here.
                if (options.Count() > 0)
                {
                    GetLowestLevelCMG(cgm, _optSet);
                }
            }

            //create the optset for the the new comparison group
            if (_parent.SubComparisonGroups.Count() == 0)
            {
                // For example, leaf B and set {A,B,C} add a child of B whose option is C.
                var folderOption = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);

                if (folderOption.Count() == 1)
                {
                    CompGroups.Add(CreateSubCompGroupforSingleBase(_parent, _optSet));
                }
            }
        }

        /// <summary>
        /// Returns true when _opt names the compare-to option of _cgm, or of an ancestor reached
        /// through ParentCGM whose set also holds the code. Returns false once a group's set lacks
        /// the code, or when _cgm is null.
        /// </summary>
        internal static bool GetOption(StructuralOption _opt, ComparisonGroupModel _cgm)
        {
            bool findOption = false;

            //since cgm only has the pipeline options we need to first verify that the option name exists within the optionset
            //now set the unique option
            if (_cgm != null)
            {
                foreach (OptSel optSel in _cgm.OptSet.OptSels)
                {
                    if (optSel.Code == _opt.Name)
                    {
                        if (optSel.Code == _cgm.CompToOptName)
                        {
                            findOption = true;
                            break;
                        }
                        else
                        {
                            // The ancestor result replaces findOption and the loop goes on, so a
                            // later OptSel with the same code can still set it to true.
                            findOption = GetOption(_opt, _cgm.ParentCGM);
                        }

                    }
                }
            }

            return findOption;
        }


        /// <summary>
        /// Joins the group's Condition with its parent's OptionName. For example, Condition "X"
        /// with parent "B" gives "X and B", and an empty Condition gives "B". When the parent's
        /// OptionName is blank, the parent's own result is returned and this group's Condition is
        /// dropped. Without a parent, the Condition is returned unchanged.
        /// </summary>
        internal static string SetCondition(ComparisonGroupModel _cgm)
        {
            string condition = _cgm.Condition;

            if (_cgm.ParentCGM != null)
            {
                if (string.IsNullOrWhiteSpace(_cgm.ParentCGM.OptionName))
                {
                    condition = SetCondition(_cgm.ParentCGM);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(condition))
                    {
                        condition = _cgm.ParentCGM.OptionName;
                    }
                    else
                    {
                        condition = condition + " and " + _cgm.ParentCGM.OptionName;
                    }

                }
            }

            return condition;
        }


        /// <summary>
        /// Builds and saves a root group for baseOpt. It takes the pipeline option whose Name
        /// equals baseOpt.Code, and its OptSet is the OptSets entry with the same Code as the
        /// chosen set.
        /// </summary>
        internal static ComparisonGroupModel CreateBaseCompGroup(OptSel baseOpt, OptSet baseOptSet)
        {
            ComparisonGroupModel cgm = new ComparisonGroupModel();
            cgm.HouseId = houseId;
            _ = cgm.GetPipelineOptions();
            cgm.OptionSets = OptSets;

            //create the option set to insert into Pipeline
            ObservableCollection<OptSel> optSels = new ObservableCollection<OptSel>();
            optSels.Add(baseOpt);

            OptSet os = new OptSet();
            // A named baseOptSet is used as is; otherwise the set holding only baseOpt is looked
            // up.
            if (!string.IsNullOrWhiteSpace(baseOptSet.Name))
            {
                os = baseOptSet;
            }
            else
            {
                os = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, optSels);
            }

            foreach (OptSet _os in cgm.OptionSets)
            {
                if (_os.Code == os.Code)
                {
                    cgm.OptSet = _os;
                    cgm.OptSet.IsSelected = true;
                    cgm.Options.Add(new ComparisonGroupOptionModel(cgm.OptSet) { Id = 0, ParentCGM = cgm.Id });
                    break;
                }
            }

            foreach (StructuralOption opt in cgm.PipelineOptions)
            {
                if (opt.Name == baseOpt.Code)
                {
                    cgm.Option = opt;
                    break;
                }
            }

            // OptionName comes from the code rather than from the pipeline option. Unlike sub
            // groups, root groups are saved with no attention check.
            cgm.OptionsId = cgm.Option.Id.ToString();
            cgm.IsChecked = false;
            cgm.OptionName = baseOpt.Code;
            string compId = Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(cgm);
            cgm.Id = compId;
            cgm.IsChecked = true;

            // Marks the passed set, which is not necessarily the one resolved above.
            baseOptSet.IsSelected = true;
            return cgm;
        }

        /// <summary>
        /// Same descent as GetLowestLevelCMG. At a matching leaf, however, it creates a new root
        /// group over the whole of _optSet for the leaf's code, then a sub group of that root for
        /// the same set; neither is attached to the leaf.
        /// </summary>
        internal static void GetLowestLevelCMGForSingleLevel(ComparisonGroupModel _parent, OptSet _optSet)
        {
            //look for subcomparison groups first
            foreach (ComparisonGroupModel cgm in _parent.SubComparisonGroups)
            {
                var options = _optSet.OptSels.Where(opt => opt.Code == cgm.OptionName);
                if (options.Count() > 0)
                {
                    GetLowestLevelCMGForSingleLevel(cgm, _optSet);
                }
            }

            if (_parent.SubComparisonGroups.Count() == 0)
            {
                var options = _optSet.OptSels.Where(opt => opt.Code == _parent.OptionName);
                if (options.Count() == 1)
                {
                    // The fresh instance is replaced in the loop, because the count check above
                    // ensures one OptSel carries the leaf's code.
                    ComparisonGroupModel cgm = new ComparisonGroupModel();
                    foreach (OptSel osel in _optSet.OptSels)
                    {
                        if (osel.Code == _parent.OptionName)
                        {
                            cgm = CreateBaseCompGroupForSingleLevel(osel, _optSet);
                            CompGroups.Add(cgm);
                            break;
                        }
                    }

                    // The sub group is built against the root just created, so its new code is
                    // found by comparing _optSet with that root's set.
                    CompGroups.Add(CreateSubCompGroup(cgm, _optSet));
                }
            }
        }


        /// <summary>
        /// Unlike CreateBaseCompGroup, the set is resolved from all of _optset's OptSels, and
        /// _optset.IsSelected is left unchanged.
        /// </summary>
        internal static ComparisonGroupModel CreateBaseCompGroupForSingleLevel(OptSel baseOpt, OptSet _optset)
        {
            ComparisonGroupModel cgm = new ComparisonGroupModel();
            cgm.HouseId = houseId;
            _ = cgm.GetPipelineOptions();
            cgm.OptionSets = OptSets;

            //create the option set to insert into Pipeline
            OptSet os = LotSpecCommon.LotSpecCommon.GetOptSetByOptSels(path, _optset.OptSels);

            foreach (OptSet _os in cgm.OptionSets)
            {
                if (_os.Code == os.Code)
                {
                    cgm.OptSet = _os;
                    cgm.OptSet.IsSelected = true;
                    cgm.Options.Add(new ComparisonGroupOptionModel(cgm.OptSet) { Id = 0, ParentCGM = cgm.Id });
                    break;
                }
            }

            foreach (StructuralOption opt in cgm.PipelineOptions)
            {
                if (opt.Name == baseOpt.Code)
                {
                    cgm.Option = opt;
                    break;
                }
            }

            cgm.OptionsId = cgm.Option.Id.ToString();
            cgm.IsChecked = false;
            cgm.OptionName = baseOpt.Code;
            string compId = Pipeline.Pipeline.SetHouseComparisonGroupToPipeline(cgm);
            cgm.Id = compId;
            cgm.IsChecked = true;

            return cgm;
        }

        /// <summary>
        /// Counts Name matches between every option in _opts and every option in _optset, returning
        /// false only when the count equals _opts.Count. For example, with _opts {B,C}, set {A,B,C}
        /// gives 2 and false, set {A,B} gives 1 and true, and an empty _opts gives 0 and false.
        /// </summary>
        internal static bool checkIfOptionIsContained(List<OptSel> _opts, OptSet _optset)
        {
            int count = 0;
            foreach (OptSel os in _opts)
            {
                foreach (OptSel os1 in _optset.OptSels)
                {
                    if (os.Name == os1.Name)
                    {
                        count++;
                    }
                }
            }

            if (count == _opts.Count)
            {
                return false;
            }

            return true;
        }
    }
}
