/*
 * Manages synoptic files in two formats, addressed by file name. It lists names, optionally under
 * a parent, and reads contents, images and image timestamps. It also saves, creates, updates,
 * copies and deletes synoptics.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.DataServices;

/// <summary>
/// Newtonsoft's StringEnumConverter writes these as strings, using the EnumMember values, which
/// here match the member names.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum SynopticType
{
    [EnumMember(Value = "Xaml")]
    Xaml,

    [EnumMember(Value = "Html")]
    Html
}

public interface ISynopticManager
{
    IReadOnlyList<string> GetSynopticNames(SynopticType type);

    IReadOnlyList<string> GetSynopticNames(SynopticType type, Guid parentId);

    IReadOnlyList<string> GetImagesFromAllSynoptics();

    DateTime GetSynopticImageInformation(string fileName);

    IReadOnlyList<string> GetSynopticsContents(IEnumerable<string> fileNames, SynopticType type);

    /// <summary>
    /// Save takes both the previous and the new file name.
    /// </summary>
    void SaveSynoptic(string previousFileName, string newFileName, SynopticType type, string content);

    /// <summary>
    /// Create and Update report success as a bool, while Save, Copy and Delete return nothing.
    /// </summary>
    bool CreateSynoptic(SynopticModel synopticModel, SynopticType type);

    bool UpdateSynoptic(string fileName, SynopticModel synopticModel, SynopticType type);

    void CopySynoptic(string fileName, SynopticType type);

    void DeleteSynoptic(string fileName, SynopticType type);

    byte[] GetImage(string fileName);
}
