/*
 * Value types holding a named configuration and its code and description options;
 * Utils.Adaptors.convertOptionNames copies the options into the XML model.
 */
using System.Collections.Generic;

namespace QuaveVex.Revit.XRAY.API.Models;

public struct Configuration
{
    public Configuration(string name, List<OptionInformation> options, string description, string code)
    {
        this.name = name;
        this.options = options;
        this.description = description;
        this.code = code;
    }

    public string name;
    /// <summary>
    /// Copying the struct copies only this list reference, so copies share one option list.
    /// </summary>
    public List<OptionInformation> options;
    public string description;
    public string code;

}

public struct OptionInformation
{
    public OptionInformation(string code, string description)
    {
        this.code = code;
        this.description = description;
    }
    public string code;
    public string description;
}
