/*
 * Plain holder pairing an accumulation amount with the TimeSpan it accumulates over and a text
 * label.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.SpecializedRepositories
{
    public class ReturnPeriod
    {
        public TimeSpan AccumulationPeriod { get; set; }
        public double Accumulation { get; set; }
        public string Label { get; set; }
    }
}
