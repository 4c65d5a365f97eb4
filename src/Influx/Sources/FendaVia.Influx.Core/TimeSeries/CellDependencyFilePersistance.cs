/*
 * Caches cell dependencies between an input grid and an output grid, as one binary file per grid
 * pair in a data folder. The file name combines both grid ids with a hash of their bounds and cell
 * counts, so a change in either grid's extent or size points to a different file. GetDependencies
 * returns an empty array when no file exists. SaveDependencies overwrites any existing file.
 */
using FendaVia.Influx.Spatial;
using System.Collections.Generic;
using System.IO;

#pragma warning disable CA1416

namespace FendaVia.Influx.TimeSeries
{
   internal class CellDependencyFilePersistance : ICellDependencyPersistance
   {
      private readonly string persistanceFolder;

      /// <summary>
      /// A null, empty or whitespace folder falls back to InfluxEnvironment.DataDirectory.
      /// </summary>
      public CellDependencyFilePersistance(string folder = null)
      {
         persistanceFolder = string.IsNullOrWhiteSpace(folder) ? InfluxEnvironment.DataDirectory : folder;
      }

      public CellDependency[] GetDependencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid)
      {
         var fileName = BuildFileName(inputGrid, outputGrid);
         if (File.Exists(fileName))
         {
            var data = File.ReadAllBytes(fileName);
            return Deserialize(data);
         }

         return new CellDependency[0];
      }

      public void SaveDependencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid, CellDependency[] dependencies)
      {
         var filename = BuildFileName(inputGrid, outputGrid);
         var data = Serialize(dependencies);
         File.WriteAllBytes(filename, data);
      }

      /// <summary>
      /// string.GetHashCode is randomized per process, so this hash is computed by hand to keep
      /// file names stable between runs. Characters at even indices feed hash1 and characters at
      /// odd indices feed hash2; for an odd length the loop stops after the last even character.
      /// </summary>
      private static int GetDeterministicHashCode(string str)
      {
         unchecked
         {
            int hash1 = (5381 << 16) + 5381;
            int hash2 = hash1;

            for (int i = 0; i < str.Length; i += 2)
            {
               hash1 = ((hash1 << 5) + hash1) ^ str[i];
               if (i == str.Length - 1)
                  break;
               hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
         }
      }

      private string BuildFileName(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid)
      {
         var hashCode = GenerateHashCode(inputGrid, outputGrid);
         var fileName = $"{inputGrid.Id}_{outputGrid.Id}_{hashCode}.dependencies";
         return Path.Combine(persistanceFolder, fileName);
      }

      private int GenerateHashCode(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid)
      {
         // The bounds and cell counts of both grids are turned into text with ToString and joined
         // with '_' to form the hash input, so a change in any one of them changes the file name.
         var parameters = new List<double> { inputGrid.Bounds.North, inputGrid.Bounds.South, inputGrid.Bounds.East, inputGrid.Bounds.West, inputGrid.Cells.Length, outputGrid.Bounds.North, outputGrid.Bounds.South, outputGrid.Bounds.East, outputGrid.Bounds.West, outputGrid.Cells.Length };
         return GetDeterministicHashCode(string.Join('_', parameters));
      }

      private byte[] Serialize(CellDependency[] dependencies)
      {
         using var ms = new MemoryStream();
         using var writer = new BinaryWriter(ms);
         // Layout: a version byte and an Int32 count. Then, for each dependency, its column, row
         // and neighbor count as Int16, followed by each neighbor's column and row as Int16 and
         // its distance and weight as doubles.
         writer.Write((byte)2); //VERSION
         writer.Write(dependencies.Length);
         foreach (var dependency in dependencies)
         {
            // Convert.ToInt16 throws OverflowException for any index or neighbor count outside the
            // Int16 range.
            writer.Write(System.Convert.ToInt16(dependency.Column));
            writer.Write(System.Convert.ToInt16(dependency.Row));
            writer.Write(System.Convert.ToInt16(dependency.Neighbors.Length));
            foreach (var neighbor in dependency.Neighbors)
            {
               writer.Write(System.Convert.ToInt16(neighbor.Column));
               writer.Write(System.Convert.ToInt16(neighbor.Row));
               writer.Write(neighbor.Distance);
               writer.Write(neighbor.Weight);
            }
         }
         return ms.ToArray();
      }

      private CellDependency[] Deserialize(byte[] data)
      {
         using var ms = new MemoryStream(data);
         using var reader = new BinaryReader(ms);
         var version = reader.ReadByte();
         // A version byte of 1 means the dependency count is an Int16; any other value is read as
         // an Int32.
         var dependenciesLength = version == 1 ? reader.ReadInt16() : reader.ReadInt32();
         var dependencies = new List<CellDependency>();
         for (int k = 0; k < dependenciesLength; k++)
         {
            var column = reader.ReadInt16();
            var row = reader.ReadInt16();
            var neighborsLength = reader.ReadInt16();

            var neighbors = new List<CellNeighbor>();
            for (int i = 0; i < neighborsLength; i++)
            {
               var column_ = reader.ReadInt16();
               var row_ = reader.ReadInt16();
               var distance = reader.ReadDouble();
               var weight = reader.ReadDouble();
               neighbors.Add(new CellNeighbor(row_, column_, distance, weight));
            }
            dependencies.Add(new CellDependency(row, column, neighbors.ToArray()));
         }
         return dependencies.ToArray();
      }
   }
}
