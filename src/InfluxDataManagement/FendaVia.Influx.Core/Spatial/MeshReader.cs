/*
 * Parses a text mesh file into a MeshGrid of nodes and elements. ProcessFile decodes the bytes as
 * UTF-8, splits them into lines, and hands the same line list to three readers. ReadFormat only
 * validates the header, throwing NotSupportedException unless it reads version 2.2, file type 0
 * and data size 8. ReadNodes and ReadElements then each locate their own section by its opening
 * and closing marker lines. Sections are found by search rather than by reading in sequence, so no
 * reader depends on where another stopped.
 */
using FendaVia.Em2s;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Globalization;

namespace FendaVia.Influx.Spatial
{
    /// <summary>
    /// Reader for mesh files format 2.2 / binary format 0
    /// </summary>
    public class MeshReader
    {

        #region public methods
        /// <summary>
        /// Process a mesh file and generate gridspatial
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static MeshGrid ProcessFile(byte[] content)
        {
            var result = new MeshGrid();
            // The CR LF pair is listed before lone CR and LF so a Windows line ending counts as
            // one break, not two. StringSplitOptions.None keeps blank lines so every physical line
            // keeps its index.
            var lines = Encoding.UTF8.GetString(content).Split(new string[] { "\r\n", "\r","\n" }, StringSplitOptions.None).ToList();
            // Runs first so a file with an unsupported header fails before any node or element is
            // parsed; it returns nothing and only throws.
            ReadFormat(lines);
            result.Nodes = ReadNodes(lines);
            result.Elements = ReadElements(lines);
            return result;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Read format
        /// </summary>
        /// <param name="lines"></param>
        /// <exception cref="NotSupportedException"></exception>
        private static void ReadFormat(List<string> lines)
        {
            // A marker is the first line starting with its text, compared ignoring case.
            // FirstOrDefault yields null when none exists, which the whitespace check below
            // rejects.
            var formatStartPosition = lines.FirstOrDefault(e => e.StartsWith("$MeshFormat", StringComparison.InvariantCultureIgnoreCase));
            var formatEndPosition = lines.FirstOrDefault(e => e.StartsWith("$EndMeshFormat", StringComparison.InvariantCultureIgnoreCase));
            //Check there is a format section
            if ((string.IsNullOrWhiteSpace(formatStartPosition)) || (string.IsNullOrWhiteSpace(formatEndPosition)))
            {
                throw new NotSupportedException(SpatialResources.MissingFormatSection);
            }
            // IndexOf finds the first line equal to the marker text, which is the same line found
            // above.
            var pos = lines.IndexOf(formatStartPosition);
            // Exactly one line must sit between the markers: $MeshFormat at 0 and $EndMeshFormat
            // at 2 passes, and any other distance throws.
            if (lines.IndexOf(formatEndPosition) - pos != 2)
            {
                throw new NotSupportedException(SpatialResources.EmptyFormatSection);
            }
            //Check the format
            var formatArgs = lines[pos + 1].Split(' ');
            // The header is split on single spaces, so a doubled space yields an empty token and
            // fails this three-token check.
            if (formatArgs.Length != 3 )
            {
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.InvalidMeshVersion, formatArgs.Length));
            }
            // Invariant culture makes the dot the decimal separator. The text 2.2 parses to the
            // same double as the literal 2.2, so the exact equality test below holds for it.
            var version = double.Parse(formatArgs[0], CultureInfo.InvariantCulture);
            var fileFormat = double.Parse(formatArgs[1], CultureInfo.InvariantCulture);
            var dataFormat = double.Parse(formatArgs[2], CultureInfo.InvariantCulture);

            //Check there is a version and is the expected one
            if (version != 2.2)
            {
                throw new NotSupportedException(SpatialResources.InvalidMeshVersion);
            }
            // File type and data size are checked separately so the thrown message identifies
            // which field is unsupported.
            if (fileFormat != 0)
            {
                throw new NotSupportedException(SpatialResources.InvalidMeshFormat);
            }
            if (dataFormat != 8)
            {
                throw new NotSupportedException(SpatialResources.InvalidMeshDataSize);
            }
        }

        /// <summary>
        /// Read mesh nodes
        /// </summary>
        /// <param name="lines"></param>
        /// <exception cref="NotSupportedException"></exception>
        private static MeshNode[] ReadNodes(List<string> lines)
        {
            var result = new List<MeshNode>();
            // As in ReadFormat, each marker is the first line starting with its text. $EndNodes
            // does not start with $Nodes, so the two searches never match the same line.
            var nodeStartPosition = lines.FirstOrDefault(e => e.StartsWith("$Nodes", StringComparison.InvariantCultureIgnoreCase));
            var nodeEndPosition = lines.FirstOrDefault(e => e.StartsWith("$EndNodes", StringComparison.InvariantCultureIgnoreCase));
            //Check there is a node section
            if ((string.IsNullOrWhiteSpace(nodeEndPosition)) || (string.IsNullOrWhiteSpace(nodeStartPosition)))
            {
                throw new NotSupportedException(SpatialResources.MissingNodeSection);
            }
            var pos = lines.IndexOf(nodeStartPosition);
            var end = lines.IndexOf(nodeEndPosition);
            // At least the count line must sit between $Nodes and $EndNodes.
            if (end - pos < 2)
            {
                throw new NotSupportedException(SpatialResources.EmptyNodeSection);
            }
            var nodes = double.Parse(lines[pos + 1], CultureInfo.InvariantCulture);
            if (end - pos != nodes + 2)
            {
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.UnexpectedNodeSectionLines, nodes + 2, (end - pos)));
            }
            for (var i = 0; i < nodes; i++)
            {
                var str = lines[pos + 2 + i];
                // RemoveEmptyEntries collapses runs of spaces; each line must hold exactly id, x,
                // y and z.
                var strArgs = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (strArgs.Length!=4)
                {
                    throw new NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.UnexpectedNodeArguments, strArgs.Length , str));
                }
                // Malformed tokens make the parse calls throw FormatException. Node ids are kept
                // as written, not renumbered.
                var id = int.Parse(strArgs[0], CultureInfo.InvariantCulture);
                var x = double.Parse(strArgs[1], CultureInfo.InvariantCulture);
                var y = double.Parse(strArgs[2], CultureInfo.InvariantCulture);
                var z = double.Parse(strArgs[3], CultureInfo.InvariantCulture);
                var meshNode = new MeshNode(id, x, y, z);
                result.Add(meshNode);
            }
            return result.ToArray();
        }


        /// <summary>
        /// Read mesh elements
        /// </summary>
        /// <param name="lines"></param>
        /// <exception cref="NotSupportedException"></exception>
        private static MeshElement[] ReadElements(List<string> lines)
        {
            var result = new List<MeshElement>();
            //Check there is an element section
            var elementStartPosition = lines.FirstOrDefault(e => e.StartsWith("$Elements", StringComparison.InvariantCultureIgnoreCase));
            var elementEndPosition = lines.FirstOrDefault(e => e.StartsWith("$EndElements", StringComparison.InvariantCultureIgnoreCase));
            if ((string.IsNullOrWhiteSpace(elementEndPosition)) || (string.IsNullOrWhiteSpace(elementStartPosition)))
            {
                throw new NotSupportedException(SpatialResources.MissingElementSection);
            }
            var pos = lines.IndexOf(elementStartPosition);
            var end = lines.IndexOf(elementEndPosition);
            if (end - pos < 2)
            {
                throw new NotSupportedException(SpatialResources.EmptyElementSection);
            }
            var nodes = double.Parse(lines[pos + 1], CultureInfo.InvariantCulture);
            // Unlike the node section, extra lines before $EndElements are accepted here; only the
            // count lines after the count line are read.
            if (end - pos < nodes + 2)
            {
                throw new NotSupportedException(StringHelper.FormatInvariantCulture(SpatialResources.UnexpectedNodeSectionLines, nodes + 2, (end - pos)));
            }
            for (var i = 0; i < nodes; i++)
            {
                var strArgs = lines[pos + 2 + i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var meshElement = new MeshElement();
                meshElement.Id = int.Parse(strArgs[0],CultureInfo.InvariantCulture);
                // Tokens are read by position: id, type, tag count, the tags, then node ids. For 1
                // 2 2 0 1 3 4 5 this gives id 1, type 2, tags [0, 1] and nodes [3, 4, 5].
                meshElement.Type = (MeshElementType)int.Parse(strArgs[1], CultureInfo.InvariantCulture);
                meshElement.TagNumber = int.Parse(strArgs[2], CultureInfo.InvariantCulture);
                for (var j=0; j< meshElement.TagNumber; j++)
                {
                    meshElement.Tags.Add(int.Parse(strArgs[3+j], CultureInfo.InvariantCulture));
                }
                // Every token after the tags is taken as a node id, so an element's node count
                // follows its line length rather than its type.
                for (var idx = (3 + meshElement.TagNumber); idx < strArgs.Length; idx++)
                {
                    meshElement.Nodes.Add(int.Parse(strArgs[idx], CultureInfo.InvariantCulture));
                }
                result.Add(meshElement);
            }
            return result.ToArray();
        }
        #endregion
    }
}
