/*
 * Provides small value extractors that each return one room property, as text, for the element
 * being scanned. Each class's Execute compares the requested parameter name, ignoring case, with
 * the key that RoomSupport.roomAvailableKeys holds for one ScanType. Only on a match does it ask
 * RoomSupport for the element's room and format the property. Otherwise it returns an empty
 * string. Every Execute swallows all exceptions, so a missing key, a null room or a failing helper
 * also gives an empty string rather than an error.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using QuaveVex.Revit.XRAY.Business;
using RoomSupport = QuaveVex.Revit.XRAY.Helpers.Utils.RoomSupport;
using QuaveVex.Revit.XRAY.Properties;

namespace QuaveVex.Revit.XRAY.ScanningEngine
{
    /// <summary>
    /// Serves four room-name variants: the unified room, the "to" room, the "from" room and the
    /// explicitly associated room. The branches are tried in that order and only the first whose
    /// key matches the parameter name runs.
    /// </summary>
    internal class SupportRoomName : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            // Stays empty unless a branch finishes. Assignment is the last step of each branch, so
            // a throw inside a branch also leaves it empty.
            var strCheckValue = "";
            try
            {
                // First throws InvalidOperationException when no dictionary entry carries the
                // requested ScanType. The empty catch absorbs it, so a missing key only makes this
                // extractor return an empty string. Both sides are lowercased, so a name differing
                // from the key only in case still matches.
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.anyRoomName).Key.ToLower())
                {
                    // Looks up the room through the unified lookup, which is also the source used
                    // by every other extractor in this file.
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // The number is stripped from the raw name first, and only then is the text
                    // passed through revealNewlinesFriendly for display.
                    strCheckValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(room));
                    
                }
                else if (Parameters.ParameterName.ToLower() ==
                        RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.toRoomName).Key
                            .ToLower())
                    {
                        // Takes the room the element is associated "to", rather than the unified
                        // room.
                        var room = RoomSupport.GetAssociatedToRoomForElement(ref Elements.Element, _doc);
                        strCheckValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(room));
                    }
                    else if (Parameters.ParameterName.ToLower() ==
                        RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.fromRoomName).Key
                            .ToLower())
                    {
                        // Takes the room the element is associated "from".
                        var room = RoomSupport.GetAssociatedFromRoomForElement(ref Elements.Element, _doc);
                        strCheckValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(room));
                    }
                    else if (Parameters.ParameterName.ToLower() ==
                        RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.explicitRoomName).Key
                            .ToLower())
                        
                    {
                        // Takes the element's explicitly associated room.
                        var room = RoomSupport.GetAssociatedRoomForElement(ref Elements.Element, _doc);
                        strCheckValue = RoomSupport.revealNewlinesFriendly(RoomSupport.stripNumberFromName(room));
                    }
                    
            }
            catch
            {
            }

            // Name results are lowercased here, so callers always get lower-case text, including
            // the empty string on no match.
            return strCheckValue.ToLower();
        }
    }

    /// <summary>
    /// Returns the unified room's abbreviation, as computed by RoomSupport.GetRoomAbbreviation, in
    /// lower case.
    /// </summary>
    internal class SupportRoomAbbreviation : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomAbbreviation).Key
                        .ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // If the room is null or the abbreviation helper throws, the exception is
                    // caught and the result stays empty.
                    strCheckValue = RoomSupport.revealNewlinesFriendly(RoomSupport.GetRoomAbbreviation(room));
                }
            }
            catch
            {
            }

            return strCheckValue.ToLower();
        }
    }

    /// <summary>
    /// Returns the unified room's number with its case kept, unlike the name and abbreviation
    /// extractors.
    /// </summary>
    internal class SupportRoomNumber : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomNumber).Key.ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // A null room makes room.Number throw. That is caught, and the method returns
                    // an empty string.
                    strCheckValue = RoomSupport.revealNewlinesFriendly(room.Number);
                }
            }
            catch
            {
            }

            return strCheckValue;
        }
    }

    /// <summary>
    /// Returns the unified room's area as a rounded number formatted as text.
    /// </summary>
    internal class SupportRoomArea : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomArea).Key.ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // Area is used as Revit reports it, with no unit conversion. Math.Round uses
                    // banker's rounding, so with a setting of 2 the value 12.3456 becomes "12.35",
                    // and 0.125 becomes "0.12". ToString follows the current culture's decimal
                    // separator. A rounding setting outside 0 to 15 throws, and the catch turns
                    // that into an empty string.
                    strCheckValue = Math.Round(room.Area, Settings.Default.GlobalRoundingValue).ToString();
                }
            }
            catch
            {
            }

            return strCheckValue;
        }
    }

    /// <summary>
    /// Returns the unified room's perimeter, rounded the same way as area.
    /// </summary>
    internal class SupportRoomPerimeter : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomPerimeter).Key
                        .ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // Uses the same global rounding setting as area and volume, so changing it
                    // changes all three outputs.
                    strCheckValue = Math.Round(room.Perimeter, Settings.Default.GlobalRoundingValue)
                        .ToString();
                }
            }
            catch
            {
            }

            return strCheckValue;
        }
    }

    /// <summary>
    /// Returns the unified room's UniqueId text, with its case kept.
    /// </summary>
    internal class SupportRoomUniqueId : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomUniqueId).Key
                        .ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // revealNewlinesFriendly is applied here as it is to the other text values.
                    strCheckValue = RoomSupport.revealNewlinesFriendly(room.UniqueId);
                }
            }
            catch
            {
            }

            return strCheckValue;
        }
    }

    /// <summary>
    /// Returns the unified room's volume as rounded text.
    /// </summary>
    internal class SupportRoomVolume : BoltOn
    {
        public string Execute(
            ref LL_Parameters Parameters,
            ref LL_PrimeKeep ToKeep,
            ref LL_PrimeDiscard ToDiscard,
            Autodesk.Revit.DB.Document _doc,
            ref LL_CompositeCondition ConditionsWithCompositeIndex,
            ref LL_Elements Elements,
            ref bool ParameterFoundInInstanceParameters)
        {
            var strCheckValue = "";
            try
            {
                if (Parameters.ParameterName.ToLower() ==
                    RoomSupport.roomAvailableKeys.First(x => x.Value == RoomSupport.ScanType.roomVolume).Key
                        .ToLower())
                {
                    var room = RoomSupport.GetUnifiedRoomForElement(ref Elements.Element, _doc);
                    // Rounded with the shared global setting and formatted in the current culture.
                    // It is empty if the room lookup or the rounding throws.
                    strCheckValue = Math.Round(room.Volume, Settings.Default.GlobalRoundingValue).ToString();
                }
            }
            catch
            {
            }

            return strCheckValue;
        }
    }
}
