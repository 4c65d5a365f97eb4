/*
 * Stores synoptic view definitions as JSON text files in a "Synoptics" folder under the data
 * directory, one file per name and type, and serves images from an "Images" folder inside it.
 * Every synoptic path is built by GetSynopticFullPathFromName, which adds the type's extension and
 * refuses names that resolve outside the folder. Create and update reject parent hierarchy ids
 * already listed in another synoptic of the same type. Content read through GetSynopticsContents
 * gets a name filled in when absent, then legacy component identifiers renamed, then legacy symbol
 * sizes enlarged, in that order. The listing by parent also filters on the current user's admin
 * status and the hierarchy services.
 */
namespace FendaVia.Influx.DataServices
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Hierarchies;
    using FendaVia.Influx.Em2sExtensions.Hierarchies;
    using FendaVia.Influx.Hierarchies;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Lordetro.Em2s.Application.Authorization;
    using IHierarchyService = FendaVia.Influx.Hierarchies.IHierarchyService;

    /// <summary>
    /// Manages synoptic views file in the file system.
    /// </summary>
    /// <seealso cref="FendaVia.Influx.DataServices.ISynopticManager" />
    public class SynopticManager : ISynopticManager
    {
        /// <summary>
        /// The name of the repository
        /// </summary>
        private const string RepositoryName = "Synoptics";

        /// <summary>
        /// The name of the repository for images
        /// </summary>
        private const string ImagesRepositoryName = "Images";

        /// <summary>
        /// The UD hierarchy service.
        /// </summary>
        private readonly IUDHierarchyService udHierarchyService;

        /// <summary>
        /// The hierarchy service.
        /// </summary>
        private readonly IHierarchyService hierarchyService;

        /// <summary>
        /// The authorization checker
        /// </summary>
        private readonly IAuthorizationChecker authorizationChecker;

        /// <summary>
        /// Used only by the two migration methods to log a failed migration before they return
        /// null.
        /// </summary>
        private readonly ILogger<SynopticManager> logger;

        /// <summary>
        /// The directory repository
        /// </summary>
        private readonly string directoryRepository;

        /// <summary>
        /// The Images folder sits inside the synoptics folder; the synoptic listing does not
        /// recurse, so it never sees the images.
        /// </summary>
        private readonly string imagesDirectoryRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynopticManager" /> class.
        /// </summary>
        /// <param name="hierarchyService">The hierarchy service.</param>
        /// <param name="udHierarchyService">The UD hierarchy service.</param>
        /// <param name="authorizationChecker">The authorization checker.</param>
        /// <param name="logger">The logger.</param>
        public SynopticManager(
            IHierarchyService hierarchyService,
            IUDHierarchyService udHierarchyService,
            IAuthorizationChecker authorizationChecker,
            ILogger<SynopticManager> logger)
        {
            // Only the two hierarchy services are checked here; the authorization checker and
            // logger are stored as given.
            ValidationHelper.IsNotNull(udHierarchyService, nameof(udHierarchyService));
            ValidationHelper.IsNotNull(hierarchyService, nameof(hierarchyService));

            this.hierarchyService = hierarchyService;
            this.udHierarchyService = udHierarchyService;
            this.authorizationChecker = authorizationChecker;
            this.logger = logger;

            // Both paths are fixed for the lifetime of the instance, so every later call works
            // against the same folders.
            directoryRepository = Path.Combine(InfluxEnvironment.DataDirectory, RepositoryName);
            imagesDirectoryRepository = Path.Combine(directoryRepository, ImagesRepositoryName);
            if (!Directory.Exists(directoryRepository))
            {
                // Creating the folders up front lets the listing methods call Directory.GetFiles
                // without a missing-directory failure on a fresh data directory.
                Directory.CreateDirectory(directoryRepository);
            }
            if (!Directory.Exists(imagesDirectoryRepository))
            {
                Directory.CreateDirectory(imagesDirectoryRepository);
            }
        }

        /// <summary>
        /// Gets the synoptic names.
        /// </summary>
        /// <returns>The list of synoptics names saved in the file system.</returns>
        public IReadOnlyList<string> GetSynopticNames(SynopticType type)
        {
            // Lists only the top level of the synoptics folder and strips the extension, so the
            // returned names are the file names that GetSynopticFullPathFromName expects back.
            // Because each type has its own extension, types sharing the folder do not mix.
            return Directory.GetFiles(this.directoryRepository, $"*.{GetFileExtension(type)}")
                .Select(Path.GetFileNameWithoutExtension).ToReadOnlyCollection();
        }

        /// <summary>
        /// Gets the synoptic names from parent.
        /// </summary>
        /// <returns>The list of synoptics names saved in the file system from parent.</returns>
        public IReadOnlyList<string> GetSynopticNames(SynopticType type, Guid parentId)
        {
            // The admin check is asynchronous but this method is synchronous, so it blocks until
            // the result is available.
            var isCurrentUserAdmin = authorizationChecker.IsCurrentUserAdmin().ConfigureAwait(false).GetAwaiter()
                .GetResult();

            // Ids of the top-level nodes of the default UD hierarchy; a parentId among them marks
            // a request made at the root.
            var rootNodesId = udHierarchyService.GetChildren(UDHierarchyDefinitions.UDDefaultHierarchy).Select(node => node.Id);
            var synopticNames = GetSynopticNames(type);

            // Contents come back already name-filled and migrated, and a file that vanished since
            // the listing is simply skipped.
            var synopticContents = GetSynopticsContents(synopticNames, type);

            // Because && binds tighter than ||, an admin asking at a root node keeps every
            // synoptic; in any other case a synoptic is kept only when
            // hierarchyService.ContainsChildren accepts parentId together with the parent ids read
            // from that synoptic's content.
            var filteredSynopticContents = synopticContents?.Where(
                synopticContent => isCurrentUserAdmin && rootNodesId.Contains(parentId) ||
                                   hierarchyService.ContainsChildren(parentId,
                                       JsonSynopticHelper.GetParentsIdsFromContent(synopticContent)));

            // The returned names are read from each kept content, not taken from the file names
            // gathered above.
            return filteredSynopticContents?.Select(JsonSynopticHelper.GetSynopticNameFromContent).ToReadOnlyCollection();
        }

        /// <summary>
        /// Gets the images available in ALL the synoptics.
        /// </summary>
        /// <returns>The list of all images found in the file system</returns>
        public IReadOnlyList<string> GetImagesFromAllSynoptics()
        {
            // Only files directly in the Images folder are listed, and the extension test is an
            // exact, case-sensitive match against ImageExtensions, so "a.png" is kept and "a.PNG"
            // is not. Names are returned with their extension.
            var imagesFromAllSynoptics = Directory.GetFiles(imagesDirectoryRepository)
                .Where(file => ImageExtensions.Contains(Path.GetExtension(file)))
                .Select(Path.GetFileName);
            return imagesFromAllSynoptics.ToReadOnlyCollection();
        }

        /// <summary>
        /// Saves the content of the synoptics.
        /// </summary>
        /// <param name="previousFileName">Previous synoptic file name that had to be deleted</param>
        /// <param name="newFileName">The new file name.</param>
        /// <param name="content">The content.</param>
        public void SaveSynoptic(string previousFileName, string newFileName, SynopticType type, string content)
        {
            // All three arguments must be non-blank before anything is deleted, so a rejected call
            // leaves the files untouched.
            ValidationHelper.IsNotNullOrWhiteSpace(previousFileName, null);
            ValidationHelper.IsNotNullOrWhiteSpace(newFileName, null);
            ValidationHelper.IsNotNullOrWhiteSpace(content, null);
            var previousFileFullPath = GetSynopticFullPathFromName(previousFileName, type);
            // The old file is removed first, so saving under the same name for both arguments
            // deletes and then rewrites it. Content is written as given, without validation or
            // migration.
            if (File.Exists(previousFileFullPath)) File.Delete(previousFileFullPath);
            File.WriteAllText(GetSynopticFullPathFromName(newFileName, type), content, Encoding.UTF8);
        }

        /// <summary>
        /// Creates a new synoptic.
        /// </summary>
        /// <param name="synopticModel">The synoptic model.</param>
        /// <returns>OK: Created | KO: A synoptic File name already exists!</returns>
        /// <exception cref="InvalidOperationException">Synoptic creation error! hierarchy exists with another synoptic. </exception>
        public bool CreateSynoptic(SynopticModel synopticModel, SynopticType type)
        {
            // Content.Name becomes the file name, so it must be present and non-blank.
            ValidationHelper.IsNotNull(synopticModel, null);
            ValidationHelper.IsNotNullOrWhiteSpace(synopticModel.Content?.Name, null);
            var filePath = GetSynopticFullPathFromName(synopticModel.Content.Name, type);

            // An existing name yields false before the hierarchy check, so a duplicate name never
            // throws.
            if (File.Exists(filePath))
                return false;

            // Throws if any of the new parent ids already appears in any stored synoptic of the
            // same type; nothing has been written at this point.
            ThrowsOnAlreadyUsedHierarchy(synopticModel.Parents, type);
            SynopticContentHelper.LoadDefaultTemplateValues(synopticModel.Content);
            var serializeJsonFromModel = JsonHelper.SerializeModelToJson(synopticModel);
            // Default template values are applied to the model first, so the file holds the model
            // with those defaults.
            File.WriteAllText(filePath, serializeJsonFromModel, Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Loads and parses every synoptic of the given type, so the cost grows with the number of
        /// stored files.
        /// </summary>
        private void ThrowsOnAlreadyUsedHierarchy(IEnumerable<SynopticHierarchy> synopticHierarchies, SynopticType type)
        {
            // Every file is parsed with JObject.Parse, so one unreadable file makes the check
            // throw.
            var allSynopticContent = GetSynopticNames(type).Select(f => this.GetSynopticContent(f, type))?.Select(JObject.Parse);

            if (CheckIfHierarchyExistsInOtherSynoptic(synopticHierarchies?.Select(h => h.Id), allSynopticContent))
            {
                throw new InvalidOperationException("Synoptic creation error! hierarchy exists with another synoptic.");
            }
        }
        /// <summary>
        /// Gets the synoptic file path from the filename.
        /// </summary>
        /// <param name="name">The file name.</param>
        /// <returns></returns>
        private string GetSynopticFullPathFromName(string name, SynopticType type)
        {
            // Example: name "Plant" with type Html gives "<data>/Synoptics/Plant.htmlsyno"; other
            // types give "Plant.syno".
            return GetFullPathInsideDirectory(directoryRepository, $"{name}.{GetFileExtension(type)}");
        }

        /// <summary>
        /// Resolves a file name against a directory and ensures the result stays inside that directory.
        /// </summary>
        /// <param name="directory">The base directory.</param>
        /// <param name="fileName">The file name relative to the base directory.</param>
        /// <returns>The full path of the file.</returns>
        private static string GetFullPathInsideDirectory(string directory, string fileName)
        {
            // Both paths are made absolute and normalised before comparison, so segments such as
            // "a/../b" are resolved before the check.
            var basePath = Path.GetFullPath(directory);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // Example: base "/data/Synoptics" and name "../x.syno" resolve to "/data/x.syno",
            // whose relative path "../x.syno" starts with ".." plus a separator and is rejected. A
            // rooted relative path appears when the target cannot be expressed relative to the
            // base, such as another drive on Windows.
            var relativePath = Path.GetRelativePath(basePath, fullPath);
            // Only ".." as a whole segment is refused; a name like "..x" stays inside the folder
            // and is accepted.
            if (Path.IsPathRooted(relativePath) ||
                relativePath == ".." ||
                relativePath.StartsWith(".." + Path.DirectorySeparatorChar) ||
                relativePath.StartsWith(".." + Path.AltDirectorySeparatorChar))
            {
                throw new ArgumentException("The file name must refer to a file inside the repository.", nameof(fileName));
            }

            return fullPath;
        }

        /// <summary>
        /// Delete the old synoptic a synoptic if the name has changed
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="type"></param>
        private void DeleteFileFromNameIfExists(string fileName, SynopticType type)
        {
            // A missing file is not an error, so deleting an unknown name does nothing.
            var synopticPath = GetSynopticFullPathFromName(fileName, type);
            if (File.Exists(synopticPath))
            {
                File.Delete(synopticPath);
            }
        }

        /// <summary>
        /// Updates the Synoptic name and delete the current synoptic if needed
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="newName"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetSynopticPathAndDeleteCurrentSynopticIfNeeded(string fileName, string newName, SynopticType type)
        {
            // The comparison is ordinal and case-sensitive, so a change of case alone counts as a
            // rename and deletes the old file.
            if (!newName.Equals(fileName))
            {
                DeleteFileFromNameIfExists(fileName, type);
                fileName = newName;
            }
            // On a rename the old file is already gone when this returns, before the caller writes
            // the new one.
            return GetSynopticFullPathFromName(fileName, type);
        }

        private JToken SerializedJsonParentsFromModel(IEnumerable<SynopticHierarchy> parentsHierarchy)
        {
            var parentSerializer = JsonHelper.SerializeModelToJson(parentsHierarchy);
            // A null serialization tells ReplaceParentsHierarchy to give up and leave the JSON
            // unchanged.
            if (parentSerializer == null)
            {
                return null;
            }

            return JToken.Parse(parentSerializer);
        }

        private bool ReplaceParentsHierarchy(string currentSynopticName, IEnumerable<SynopticHierarchy> parentsHierarchy, JObject synopticJson, SynopticType type)
        {
            // The synoptic being updated is excluded by comparing each stored content.name with
            // currentSynopticName; when content.name is absent, the negated null falls to "??
            // true", so such files stay in the check.
            var allSynopticContent = GetSynopticNames(type)?.Select(f => this.GetSynopticContent(f, type)).Select(JObject.Parse)
                .Where(s => !s.SelectToken("content.name")?.ToString().Equals(currentSynopticName) ?? true);

            // Throws before the JSON is touched, so a rejected update writes nothing.
            if (CheckIfHierarchyExistsInOtherSynoptic(parentsHierarchy?.Select(h => h.Id), allSynopticContent))
            {
                throw new InvalidOperationException("Synoptic update error! hierarchy exists with another synoptic.");
            }

            var parentsJsonValue = SerializedJsonParentsFromModel(parentsHierarchy);
            if (parentsJsonValue == null)
            {
                return false;
            }

            // Removing and re-adding moves "parents" to the end of the object, replacing whatever
            // value was stored.
            synopticJson.Remove("parents");
            synopticJson.Add("parents", parentsJsonValue);
            return true;
        }

        private void UpdateFieldInTheContent(JObject synopticJson, string fieldName, string value, bool mustNotBeWhiteSpace = true)
        {
            // A null field name makes the call a no-op.
            if (fieldName == null)
            {
                return;
            }

            if (mustNotBeWhiteSpace)
            {
                // The name path requires a non-blank value; the description path passes false and
                // so accepts empty or whitespace text.
                ValidationHelper.IsNotNullOrWhiteSpace(value, null);
            }
            else
            {
                ValidationHelper.IsNotNull(fieldName, null);
            }

            // The field is written inside the "content" object, not at the root.
            JsonHelper.SetField(synopticJson.SelectToken("$.content"), fieldName, value);
        }

        private bool IsTheNewNameAlreadyUseForAnotherSynoptic(string fileName, SynopticModel synopticModel, SynopticType type)
        {
            // True only when the model carries a non-blank name, a file with that name exists, and
            // it differs from the file being updated. Example: updating "A" with name "B" while
            // "B.syno" exists gives true; keeping "A" gives false.
            return synopticModel.Content != null &&
                       !string.IsNullOrWhiteSpace(synopticModel.Content.Name) &&
                       File.Exists(GetSynopticFullPathFromName(synopticModel.Content.Name, type)) &&
                       fileName != synopticModel.Content.Name;
        }

        /// <summary>
        /// Updates the synoptic.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="synopticModel">The synoptic model.</param>
        /// <returns>
        /// OK: Updated | KO: An Error occured
        /// </returns>
        public bool UpdateSynoptic(string fileName, SynopticModel synopticModel, SynopticType type)
        {
            ValidationHelper.IsNotNull(synopticModel, null);
            ValidationHelper.IsNotNullOrWhiteSpace(fileName, null);

            // A missing Content or a name clash returns false before the stored file is read.
            if (synopticModel.Content == null || IsTheNewNameAlreadyUseForAnotherSynoptic(fileName, synopticModel, type))
            {
                return false;
            }

            var synopticContent = this.GetSynopticContent(fileName, type);
            if (synopticContent == null)
            {
                return false;
            }

            // The stored text comes from GetSynopticContent, and the edits below are made on this
            // parsed copy.
            var synopticJson = JObject.Parse(synopticContent);
            if (synopticJson == null)
            {
                return false;
            }

            // Name and description are written into the parsed JSON; other stored fields stay as
            // they were on disk.
            UpdateFieldInTheContent(synopticJson, "name", synopticModel.Content.Name);
            UpdateFieldInTheContent(synopticJson, "description", synopticModel.Content.Description, false);

            // Parents are replaced only after the uniqueness check against other synoptics of the
            // type passes.
            if (!ReplaceParentsHierarchy(fileName, synopticModel.Parents, synopticJson, type))
            {
                return false;
            }

            // Resolving the target path also deletes the old file when the name changed, so a
            // rename is delete-then-write.
            File.WriteAllText(GetSynopticPathAndDeleteCurrentSynopticIfNeeded(fileName, synopticModel.Content.Name, type), synopticJson.ToString(), Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Copy synoptics 
        /// </summary>
        /// <param name="fileName">The file to copy</param>
        public void CopySynoptic(string fileName, SynopticType type)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(fileName, null);
            // An unknown name returns silently rather than throwing.
            if (File.Exists(GetSynopticFullPathFromName(fileName, type)) is false)
            {
                return;
            }

            string content = this.GetSynopticContent(fileName, type);
            // Example: copying "Plant" writes "Copy of Plant"; an existing file with that name is
            // overwritten.
            string name = $"Copy of {fileName}";
            string newFileNameFullPath = GetSynopticFullPathFromName(name, type);
            // The copy gets an empty parents list, so it does not claim the hierarchy ids still
            // held by the source.
            string updateContent = UpdateContentForCopy(content, name);
            File.WriteAllText(newFileNameFullPath, updateContent, Encoding.UTF8);
        }

        /// <summary>
        /// Update content for Copy with parent hierarchy removement
        /// </summary>
        /// <param name="content">The content to update</param>
        /// <returns>The updated content</returns>
        internal static string UpdateContentForCopy(string content, string name)
        {
            try
            {
                // Invalid JSON throws JsonReaderException, caught below to return null; other
                // exceptions, such as a non-object "content", are not caught.
                var jsonContent = JObject.Parse(content);

                var jsonContentContent = jsonContent;
                var innerJsonContent = jsonContent.SelectToken("$.content");

                //for backward compatibility
                if (innerJsonContent != null)
                {
                    // With a nested "content" object the name goes there; otherwise it is written
                    // at the root, the older layout.
                    jsonContentContent = (JObject)innerJsonContent;
                }

                jsonContentContent["name"] = name;

                // Parents are cleared on the root object whichever layout holds the name.
                RemoveParents(jsonContent);

                return jsonContent.ToString();
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        internal static JObject RemoveParents(JObject jsonContent)
        {
            // Looks only at a root-level "parents" property; if it is absent the JSON is returned
            // unchanged.
            var prop = jsonContent["parents"];

            if (prop?.Parent != null)
            {
                // Replacing the whole property keeps its position in the object and leaves an
                // empty JSON array.
                prop.Parent.Replace(new JProperty("parents", Array.Empty<object>()));
            }

            return jsonContent;
        }

        /// <summary>
        /// Update content for detail if content has no defined name
        /// </summary>
        /// <param name="content">The content to update</param>
        /// <param name="name">The name to append</param>
        /// <returns>The updated content</returns>
        internal static string AppendNameIfNotDefined(string content, string name)
        {
            try
            {
                // Invalid JSON returns null, as in UpdateContentForCopy.
                var jsonContent = JObject.Parse(content);

                var jsonContentContent = jsonContent;
                var innerJsonContent = jsonContent.SelectToken("$.content");

                //for backward compatibility
                if (innerJsonContent != null)
                {
                    // The name target follows the same nested-or-root rule as
                    // UpdateContentForCopy.
                    jsonContentContent = (JObject)innerJsonContent;
                }

                // The actual rule for when the name is written lies in
                // JsonHelper.SetFieldIfNotEmpty; this method only picks the target object.
                JsonHelper.SetFieldIfNotEmpty(jsonContentContent, "name", name);

                return jsonContent.ToString();
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
        #region ComponentTypeIdentifierMigration

        /// <summary>
        /// Maps each legacy component identifier to its current one. No value is also a key, so
        /// applying the map once gives the final identifier.
        /// </summary>
        private static readonly IDictionary<string, string> ComponentTypeIdentifierMigrationsRenaming =
            new Dictionary<string, string>
            {
                { "regulated-weir-symbol", "sliding-gate-symbol" }, { "pump-group-symbol", "pumping-station-symbol" },
                { "screw-pump-group-symbol", "screw-pumping-station-symbol" }
            };

        /// <summary>
        /// Identifiers whose symbols MigratePushpinSize enlarges; matching is case-insensitive.
        /// </summary>
        private static readonly List<string> ComponentTypeIdentifierMigrationsResizing = new List<string>
        {
            // Vannes
            "gate-symbol",
            "sliding-gate-symbol",
            "sliding-gate-reverse-symbol",
            "rectangular-gate-regulator-symbol",
            "sliding-gate-regulator-symbol",
            "sliding-gate-reverse-regulator-symbol",

            // Pompage
            "pump-symbol",
            "pumping-station-symbol",
            "screw-pumping-station-symbol",
            "pump-group-regulator-symbol",

            // Brassage
            "agitator-group-symbol",

            // Aération
            "aqdvud-aerator-group-symbol",

            // Stockage
            "storagetank-symbol",
            "storagetank-bis-symbol",
            "storagebassin-symbol",
            "retention-tank-symbol",

            // Mesure
            "pluviometer-symbol",
            "overflow-symbol",
            "weir-symbol",
            "flowmeter-symbol",
            "levelmeter-symbol",
            "monitoring-station-symbol",
            "weather-station-symbol",
            "waste-water-treatment-plant-symbol",
            "gate-group-symbol",
            "catchpit-inlet-symbol"
        };

        /// <summary>
        /// Null or empty input is returned as is, so a null from an earlier step passes straight
        /// through.
        /// </summary>
        internal string MigrateComponentTypeIdentifiers(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            try
            {
                const string identifier = "componentTypeIdentifier";
                var jsonContent = JObject.Parse(content);
                // Only items under "content.items" are visited, so root-level layouts are left
                // alone.
                var synopticItems = jsonContent.SelectTokens("$.content.items[*]");

                foreach (var renamingPair in ComponentTypeIdentifierMigrationsRenaming)
                {
                    foreach (var symbolJsonDictionary in synopticItems.OfType<JObject>())
                    {
                        // Both the property name and the value are compared ignoring case; a match
                        // is replaced by the mapped identifier under the exact
                        // "componentTypeIdentifier" key.
                        if (symbolJsonDictionary.TryGetValue(identifier, StringComparison.OrdinalIgnoreCase, out var symbolIdentifier) &&
                            string.Compare(symbolIdentifier.ToString(), renamingPair.Key, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            symbolJsonDictionary[identifier] = renamingPair.Value;
                        }
                    }
                }

                // Output is compact JSON, so stored indentation is lost in what callers receive.
                return jsonContent.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                // Any failure, including unparsable JSON, is logged and turns the whole content
                // into null.
                logger.LogError(ex, "Couldn't migrate component type identifiers for the synoptic view.");
                return null;
            }
        }

        internal string MigratePushpinSize(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            try
            {
                const string identifier = "componentTypeIdentifier";
                const string displayOptions = "displayOptions";
                // An increment of 0.5 enlarges each matched symbol by half, to 1.5 times its size.
                var increment = 0.5;
                var jsonContent = JObject.Parse(content);

                foreach (var symbolJsonDictionary in jsonContent.SelectTokens("$.content.items[*]").OfType<JObject>())
                {
                    // Items with no identifier property pass this test as well as those whose
                    // identifier is in the resizing list, so both are resized.
                    if (!symbolJsonDictionary.TryGetValue(identifier, StringComparison.OrdinalIgnoreCase, out var symbolIdentifier) ||
                        ComponentTypeIdentifierMigrationsResizing.Any(c => string.Compare(symbolIdentifier.ToString(), c, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        var displayOptionsJson = symbolJsonDictionary[displayOptions];
                        if (displayOptionsJson == null)
                        {
                            continue;
                        }

                        // Items whose display options lack a height or width are skipped
                        // unchanged.
                        var height = (double?)displayOptionsJson.SelectToken("height");
                        var width = (double?)displayOptionsJson.SelectToken("width");

                        if (height == null || width == null)
                        {
                            continue;
                        }

                        var isMigrated = (bool?)displayOptionsJson["updatedRatio"];

                        // The updatedRatio flag makes the migration run once per item, even though
                        // it is applied on every read.
                        if (isMigrated != null && isMigrated.Value)
                        {
                            continue;
                        }

                        // Example: width 40, height 20, x 100, y 50 become width 60, height 30, x
                        // 90, y 45; the centre stays at (120, 60) because x and y move back by a
                        // quarter of the old size.
                        displayOptionsJson["height"] = height * (1 + increment);
                        displayOptionsJson["width"] = width * (1 + increment);

                        // A missing x or y makes the cast throw, which the catch below turns into
                        // null for the whole content.
                        var x = (double)displayOptionsJson["x"];
                        var y = (double)displayOptionsJson["y"];

                        displayOptionsJson["x"] = x - width * increment / 2;
                        displayOptionsJson["y"] = y - height * increment / 2;
                        displayOptionsJson["updatedRatio"] = true;
                    }
                }

                return jsonContent.ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Couldn't migrate pushpin sizes for the synoptic view.");
                return null;
            }
        }
        #endregion ComponentTypeIdentifierMigration

        #region hierarchy parent checks

        private bool CheckIfHierarchyExistsInOtherSynoptic(IEnumerable<string> hierarchyIds, IEnumerable<JObject> synopticContents)
        {
            // No requested ids means nothing can conflict, so the check passes without reading any
            // content.
            if (hierarchyIds == null || !hierarchyIds.Any())
            {
                return false;
            }

            // Collects every "parents[*].id" from the given contents and compares their string
            // form with the requested ids.
            var existingIds = synopticContents.SelectNonNull(s => s.SelectTokens("parents[*].id")).SelectMany(s => s);
            return existingIds != null && existingIds.Any(existingId => hierarchyIds.Contains(existingId.ToString()));
        }

        private bool CheckIfHierarchyExistsInOtherSynoptic(IEnumerable<JToken> hierarchyIds, string[] synopticContents)
        {
            if (hierarchyIds == null || !hierarchyIds.Any())
            {
                return false;
            }

            // Each raw content string is parsed here, so one invalid entry makes the check throw.
            var existingIds = synopticContents.SelectNonNull(s => JObject.Parse(s).SelectTokens("parents[*].id"))
                .SelectMany(s => s);
            return existingIds != null && existingIds.Any(s => hierarchyIds.Contains(s));
        }

        /// <summary>
        /// Checks if there is already a synoptic with such hierarchy id
        /// </summary>
        /// <param name="content">The new synoptic content</param>
        /// <param name="synopticContents">The list of existing synoptic contents</param>
        /// <returns>Should be false but would return true if a hierarchy already exists on a synoptic</returns>
        internal bool CheckIfHierarchyExistsInOtherSynoptic(string content, string[] synopticContents)
        {
            // The ids are read from the new content's own "parents" array and checked against the
            // given existing contents.
            var id = JObject.Parse(content).SelectTokens("parents[*].id");
            return CheckIfHierarchyExistsInOtherSynoptic(id, synopticContents);
        }

        #endregion hierarchy parent checks
        /// <summary>
        /// Deletes the synoptics.
        /// </summary>
        /// <param name="fileName">The files name</param>
        public void DeleteSynoptic(string fileName, SynopticType type)
        {
            // The name must be non-blank; an unknown name is otherwise ignored.
            ValidationHelper.IsNotNullOrWhiteSpace(fileName, null);
            DeleteFileFromNameIfExists(fileName, type);
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>OK: The image in bytes | KO: Throws <see cref="T:System.IO.FileNotFoundException" /> </returns>
        public byte[] GetImage(string fileName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(fileName, null);
            var path = fileName;
            // A name without an extension is assumed to be a PNG, so "logo" is read as "logo.png".
            if (string.IsNullOrWhiteSpace(Path.GetExtension(fileName)))
            {
                //not found so forcing the supposed extension (old version)
                path = fileName + ".png";
            }

            // The path is confined to the Images folder, so a name like "../x.png" throws
            // ArgumentException.
            var filePath = GetFullPathInsideDirectory(imagesDirectoryRepository, path);
            if (!File.Exists(filePath))
            {
                // The exception message carries the full resolved path.
                throw new FileNotFoundException(filePath);
            }

            return File.ReadAllBytes(filePath);
        }

        /// <summary>
        /// Gets the synoptic image last write time.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Last write time.</returns>
        public DateTime GetSynopticImageInformation(string fileName)
        {
            ValidationHelper.IsNotNullOrWhiteSpace(fileName, null);
            var path = fileName;
            // Extensionless names get the same ".png" default as GetImage, so both methods resolve
            // the same file.
            if (string.IsNullOrWhiteSpace(Path.GetExtension(fileName)))
            {
                //not found so forcing the supposed extension (old version)
                path = fileName + ".png";
            }

            // Unlike GetImage, the file is not checked for existence, so a missing image does not
            // throw here.
            var fileInformation = new FileInfo(GetFullPathInsideDirectory(imagesDirectoryRepository, path));

            return fileInformation.LastWriteTimeUtc;
        }

        public virtual IReadOnlyList<string> GetSynopticsContents(IEnumerable<string> fileNames, SynopticType type)
        {
            // Names whose file is missing are skipped, so the list can be shorter than the input;
            // an entry can be null when a migration step fails.
            ValidationHelper.IsNotNull(fileNames, null);
            var synopticsContent = new List<string>();
            foreach (var fileName in fileNames)
            {
                var fileFullPath = GetSynopticFullPathFromName(fileName, type);
                if (File.Exists(fileFullPath))
                {
                    // Order matters: the name is filled in first, then identifiers are renamed,
                    // and only then are sizes changed, using the renamed identifiers.
                    var serializedFileContent = AppendNameIfNotDefined(File.ReadAllText(fileFullPath, Encoding.UTF8), fileName);
                    serializedFileContent = MigrateComponentTypeIdentifiers(serializedFileContent);
                    serializedFileContent = MigratePushpinSize(serializedFileContent);
                    synopticsContent.Add(serializedFileContent);
                }
            }

            return synopticsContent;
        }

        /// <summary>
        /// Gets the synoptic file extension with a mapping on type
        /// </summary>
        /// <param name="type">Synoptic type</param>
        /// <returns>The file extension</returns>
        private string GetFileExtension(SynopticType type)
        {
            // Only Html gets its own extension; every other type, present or added later, falls to
            // "syno".
            switch (type)
            {
                case SynopticType.Html:
                    return "htmlsyno";

                default:
                    return "syno";
            }
        }

        /// <summary>
        /// An array used to check the file extension of the images.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".png", ".svg" };
    }
}
