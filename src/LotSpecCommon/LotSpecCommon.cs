/*
 * Static pass-throughs that let other plugins read option sets, option selections and option
 * groups from a LotSpec XML file at a given path through LotSpecXml. There is also a check for
 * whether the LotSpec assembly is loaded.
 */
namespace QuaveVex.Revit.XRAY.LotSpecCommon
{
    using LotSpec.Common;
    using LotSpec.Common.Models;
    using System;
    using System.Collections.ObjectModel;
    using System.Reflection;

    /// <summary>
    /// Common functions related to LotSpec retrieval for other plugins
    /// </summary>
    public static class LotSpecCommon
    {
        public static bool IsLotSpecInstalled()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly s in assemblies)
            {
                // Only this exact assembly name matches, so a build for another Revit year counts
                // as not installed. Only assemblies already loaded into the current AppDomain are
                // checked, not files on disk.
                if (s.GetName().Name == "LotSpec-Revit_2021")
                {
                    return true;
                }
            }
            return false;
        }
        public static ObservableCollection<OptSet> GetLotSpecOptionSets(string _path)
        {
            return LotSpecXml.GetOptSets(_path);
        }
        public static ObservableCollection<OptSel> GetLotSpecOptions(string _path)
        {
            return LotSpecXml.GetOptSels(_path, true);
        }
        public static OptGroup GetOptionGroupOptions(string _path, OptGroup _og)
        {
            return LotSpecXml.GetOptGroup(_path, _og, true);
        }
        public static OptSet GetOptSetByOptSels(string _path, ObservableCollection<OptSel> _optSels)
        {
            // The observable collection is passed on as a list through Extensions.ToList before
            // the lookup.
            return LotSpecXml.GetOptSetBySels(_path, Extensions.ToList(_optSels));
        }
    }
}
