// Stand-in for the Em2s platform's general string helpers (culture-aware formatting, casing, file-name cleaning).
using System.Globalization;
using System.Text;
using FendaVia.Em2s.IO;

namespace FendaVia.Em2s
{
    /// <summary>String extension methods of the platform helper library.</summary>
    public static partial class StringExtensions
    {
        /// <summary><see cref="string.Format(IFormatProvider, string, object[])"/> with the current culture.</summary>
        public static string FormatCurrentCulture(this string format, params object[] args)
            => string.Format(CultureInfo.CurrentCulture, format ?? string.Empty, args ?? Array.Empty<object>());

        /// <summary><see cref="string.Format(IFormatProvider, string, object[])"/> with the current UI culture.</summary>
        public static string FormatCurrentUICulture(this string format, params object[] args)
            => string.Format(CultureInfo.CurrentUICulture, format ?? string.Empty, args ?? Array.Empty<object>());

        /// <summary><see cref="string.Format(IFormatProvider, string, object[])"/> with the invariant culture.</summary>
        public static string FormatInvariantCulture(this string format, params object[] args)
            => string.Format(CultureInfo.InvariantCulture, format ?? string.Empty, args ?? Array.Empty<object>());

        /// <summary>Replaces the characters that a file name cannot hold by '_'.</summary>
        public static string GetValidStringForFileName(this string text) => PathHelper.GetValidStringForFileName(text);

        /// <summary>"MyName" -> "myName" (leading upper-case run lowered, as JSON camel casing does).</summary>
        public static string ToCamelCase(this string text)
        {
            if (string.IsNullOrEmpty(text) || !char.IsUpper(text[0]))
            {
                return text;
            }

            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                bool hasNext = i + 1 < chars.Length;
                if (i > 0 && hasNext && !char.IsUpper(chars[i + 1]))
                {
                    break;
                }
                chars[i] = char.ToLowerInvariant(chars[i]);
            }
            return new string(chars);
        }

        /// <summary>Lowers the first letter only ("StartTime" -> "startTime").</summary>
        public static string ToLowerFirstLetter(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return char.ToLowerInvariant(text[0]) + text.Substring(1);
        }
    }
}

namespace FendaVia.Em2s.IO
{
    /// <summary>File and path helpers.</summary>
    public static partial class PathHelper
    {
        private static readonly char[] InvalidFileNameChars = Path.GetInvalidFileNameChars()
            .Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
            .Distinct()
            .ToArray();

        /// <summary>Replaces the characters that a file name cannot hold (on any system) by '_'.</summary>
        public static string GetValidStringForFileName(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var builder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                builder.Append(Array.IndexOf(InvalidFileNameChars, c) >= 0 || char.IsControl(c) ? '_' : c);
            }
            return builder.ToString();
        }

        /// <summary>True when the text is a usable path (not empty, no invalid path characters, no invalid file-name characters in the last part).</summary>
        public static bool IsValid(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            string fileName = Path.GetFileName(path);
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>Deletes the file when it exists.</summary>
        public static void DeleteFileIfExists(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>Creates the directory (and its parents) when missing.</summary>
        public static void CreateDirectoriesIfNotExists(string directory)
        {
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>Joins URL parts with exactly one '/' between them.</summary>
        public static string CombineUrl(params string[] parts)
        {
            var builder = new StringBuilder();
            foreach (string part in parts ?? Array.Empty<string>())
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                if (builder.Length == 0)
                {
                    builder.Append(part.TrimEnd('/'));
                }
                else
                {
                    builder.Append('/').Append(part.Trim('/'));
                }
            }
            return builder.ToString();
        }
    }
}
