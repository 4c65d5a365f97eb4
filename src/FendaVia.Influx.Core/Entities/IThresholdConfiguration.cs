/*
 * A named threshold at a level, with a replaceable condition collection; Annotation is read-only,
 * and a flag sets whether the name is shown as an annotation.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Entities;

public interface IThresholdConfiguration
{
    string Name { get; set; }
    ThresholdLevel Level { get; set; }
    Collection<ThresholdConfigurationCondition> Conditions { get; set; }
    bool DisplayNameAsAnnotation { get; set; }
    string Annotation { get; }
}
