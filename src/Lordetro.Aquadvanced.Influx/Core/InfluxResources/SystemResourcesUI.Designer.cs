namespace FendaVia.Influx {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SystemResourcesUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SystemResourcesUI() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.System.SystemResourcesUI", typeof(SystemResourcesUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes les
        ///   recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activer continuité.
        /// </summary>
        internal static string ActivateContinuityThreshold {
            get {
                return ResourceManager.GetString("ActivateContinuityThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Adresse.
        /// </summary>
        internal static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fonction.
        /// </summary>
        internal static string AggregationFunction {
            get {
                return ResourceManager.GetString("AggregationFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mode.
        /// </summary>
        internal static string AggregationMethod {
            get {
                return ResourceManager.GetString("AggregationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fenêtre.
        /// </summary>
        internal static string AggregationPeriod {
            get {
                return ResourceManager.GetString("AggregationPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fenêtre.
        /// </summary>
        internal static string AggregationPeriod1 {
            get {
                return ResourceManager.GetString("AggregationPeriod1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clé API.
        /// </summary>
        internal static string ApiKey {
            get {
                return ResourceManager.GetString("ApiKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de tuiles ArcGIS.
        /// </summary>
        internal static string ArcGISTileLayer {
            get {
                return ResourceManager.GetString("ArcGISTileLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zone.
        /// </summary>
        internal static string Area {
            get {
                return ResourceManager.GetString("Area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zones.
        /// </summary>
        internal static string Areas {
            get {
                return ResourceManager.GetString("Areas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ascii.
        /// </summary>
        internal static string Ascii {
            get {
                return ResourceManager.GetString("Ascii", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Entité attachée.
        /// </summary>
        internal static string AttachedEntity {
            get {
                return ResourceManager.GetString("AttachedEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Propriété attachée.
        /// </summary>
        internal static string AttachedProperties {
            get {
                return ResourceManager.GetString("AttachedProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Propriété attachée.
        /// </summary>
        internal static string AttachedProperty {
            get {
                return ResourceManager.GetString("AttachedProperty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série attachée.
        /// </summary>
        internal static string AttachedScalarTimeSeries {
            get {
                return ResourceManager.GetString("AttachedScalarTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètre attaché.
        /// </summary>
        internal static string AttachedSetting {
            get {
                return ResourceManager.GetString("AttachedSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres attachés.
        /// </summary>
        internal static string AttachedSettings {
            get {
                return ResourceManager.GetString("AttachedSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Plage automatique.
        /// </summary>
        internal static string AutoRange {
            get {
                return ResourceManager.GetString("AutoRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Moy..
        /// </summary>
        internal static string Avg {
            get {
                return ResourceManager.GetString("Avg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Url du fond de plan.
        /// </summary>
        internal static string BackgroundLayerUrl {
            get {
                return ResourceManager.GetString("BackgroundLayerUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résolution du rendu.
        /// </summary>
        internal static string BitmapResolution {
            get {
                return ResourceManager.GetString("BitmapResolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Corps.
        /// </summary>
        internal static string Body {
            get {
                return ResourceManager.GetString("Body", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cache.
        /// </summary>
        internal static string Cache {
            get {
                return ResourceManager.GetString("Cache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Durée du cache.
        /// </summary>
        internal static string CacheDuration {
            get {
                return ResourceManager.GetString("CacheDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stratégie de cache.
        /// </summary>
        internal static string CacheStrategy {
            get {
                return ResourceManager.GetString("CacheStrategy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres de capteur événements.
        /// </summary>
        internal static string CatchpitEventGlobalSettings {
            get {
                return ResourceManager.GetString("CatchpitEventGlobalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle de couleur.
        /// </summary>
        internal static string ColorScale {
            get {
                return ResourceManager.GetString("ColorScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle de couleur (référence).
        /// </summary>
        internal static string ColorScaleReference {
            get {
                return ResourceManager.GetString("ColorScaleReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelles de couleur.
        /// </summary>
        internal static string ColorScales {
            get {
                return ResourceManager.GetString("ColorScales", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Période de calcul.
        /// </summary>
        internal static string ComputePeriod {
            get {
                return ResourceManager.GetString("ComputePeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fenêtre de calcul.
        /// </summary>
        internal static string ComputeWindow {
            get {
                return ResourceManager.GetString("ComputeWindow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Connecteurs.
        /// </summary>
        internal static string Connectors {
            get {
                return ResourceManager.GetString("Connectors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuils de rupture.
        /// </summary>
        internal static string ContinuityThresholdDuration {
            get {
                return ResourceManager.GetString("ContinuityThresholdDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuils de rupture.
        /// </summary>
        internal static string ContinuityThresholdsSettings {
            get {
                return ResourceManager.GetString("ContinuityThresholdsSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Date de création.
        /// </summary>
        internal static string CreationDate {
            get {
                return ResourceManager.GetString("CreationDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Créateur.
        /// </summary>
        internal static string Creator {
            get {
                return ResourceManager.GetString("Creator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil critique maximum.
        /// </summary>
        internal static string CriticalMaxThreshold {
            get {
                return ResourceManager.GetString("CriticalMaxThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil critique minimum.
        /// </summary>
        internal static string CriticalMinThreshold {
            get {
                return ResourceManager.GetString("CriticalMinThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Importation de données CSV.
        /// </summary>
        internal static string CSVDataImport {
            get {
                return ResourceManager.GetString("CSVDataImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Colonnes des séries.
        /// </summary>
        internal static string CSVDataImportSeries {
            get {
                return ResourceManager.GetString("CSVDataImportSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Index de la colonne.
        /// </summary>
        internal static string CSVDataImportSeriesIndex {
            get {
                return ResourceManager.GetString("CSVDataImportSeriesIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnemonique de la colonne.
        /// </summary>
        internal static string CSVDataImportSeriesMnemonic {
            get {
                return ResourceManager.GetString("CSVDataImportSeriesMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur initiale.
        /// </summary>
        internal static string CurrentValue {
            get {
                return ResourceManager.GetString("CurrentValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum du chart des cumuls journalier.
        /// </summary>
        internal static string DailyRainfallAccumulationChartMaximum {
            get {
                return ResourceManager.GetString("DailyRainfallAccumulationChartMaximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contenu.
        /// </summary>
        internal static string Data {
            get {
                return ResourceManager.GetString("Data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Formulaire de saisie.
        /// </summary>
        internal static string DataEditForm {
            get {
                return ResourceManager.GetString("DataEditForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupe.
        /// </summary>
        internal static string DataEditFormGroup {
            get {
                return ResourceManager.GetString("DataEditFormGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Item.
        /// </summary>
        internal static string DataEditFormItem {
            get {
                return ResourceManager.GetString("DataEditFormItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string DataEditFormTimeSeriesItem {
            get {
                return ResourceManager.GetString("DataEditFormTimeSeriesItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type.
        /// </summary>
        internal static string DataEditFormType {
            get {
                return ResourceManager.GetString("DataEditFormType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Types.
        /// </summary>
        internal static string DataEditFormTypes {
            get {
                return ResourceManager.GetString("DataEditFormTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série.
        /// </summary>
        internal static string DataEditSerie {
            get {
                return ResourceManager.GetString("DataEditSerie", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Au moins une série doit avoir un champ source egale à &apos;Saisie manuelle (BD)&apos;.
        /// </summary>
        internal static string DataImportMustHaveSerieWithManualDataSourceErrorMessage {
            get {
                return ResourceManager.GetString("DataImportMustHaveSerieWithManualDataSourceErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extraction données à importer.
        /// </summary>
        internal static string DataImportSource {
            get {
                return ResourceManager.GetString("DataImportSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Offset.
        /// </summary>
        internal static string DataOffset {
            get {
                return ResourceManager.GetString("DataOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type des données.
        /// </summary>
        internal static string DataSamplesType {
            get {
                return ResourceManager.GetString("DataSamplesType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Facteur d&apos;échelle.
        /// </summary>
        internal static string DataScale {
            get {
                return ResourceManager.GetString("DataScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séparateur de données.
        /// </summary>
        internal static string DataSeparator {
            get {
                return ResourceManager.GetString("DataSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Index de colonne de la date introuvable.
        /// </summary>
        internal static string DateColumnIndexNotFound {
            get {
                return ResourceManager.GetString("DateColumnIndexNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique de colonne de la date introuvable.
        /// </summary>
        internal static string DateColumnMnemonicNotFound {
            get {
                return ResourceManager.GetString("DateColumnMnemonicNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Colonne de date.
        /// </summary>
        internal static string DateTimeColumnNumber {
            get {
                return ResourceManager.GetString("DateTimeColumnNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format de la date.
        /// </summary>
        internal static string DateTimeFormat {
            get {
                return ResourceManager.GetString("DateTimeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique de la date.
        /// </summary>
        internal static string DateTimeMnemonic {
            get {
                return ResourceManager.GetString("DateTimeMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séparateur décimal.
        /// </summary>
        internal static string DecimalSeparator {
            get {
                return ResourceManager.GetString("DecimalSeparator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres par défaut de la carte.
        /// </summary>
        internal static string DefaultMapSettings {
            get {
                return ResourceManager.GetString("DefaultMapSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Description.
        /// </summary>
        internal static string Definition {
            get {
                return ResourceManager.GetString("Definition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Description.
        /// </summary>
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les dimensions des colonnes contenues dans le fichier ne correspondent pas aux dimensions de l&apos;axe spatiale de la série temporelle spatiale.
        /// </summary>
        internal static string DimensionMismatch {
            get {
                return ResourceManager.GetString("DimensionMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ordre des dimensions dans le fichier.
        /// </summary>
        internal static string DimensionPattern {
            get {
                return ResourceManager.GetString("DimensionPattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle discrète.
        /// </summary>
        internal static string DiscreteScale {
            get {
                return ResourceManager.GetString("DiscreteScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Afficher en pourcentage.
        /// </summary>
        internal static string DisplayAsClosingPercentage {
            get {
                return ResourceManager.GetString("DisplayAsClosingPercentage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Condition d&apos;affichage.
        /// </summary>
        internal static string DisplayCondition {
            get {
                return ResourceManager.GetString("DisplayCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Afficher la valeur courante dans la légende.
        /// </summary>
        internal static string DisplayCurrentValueInLegend {
            get {
                return ResourceManager.GetString("DisplayCurrentValueInLegend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom pour l&apos;affichage.
        /// </summary>
        internal static string DisplayName {
            get {
                return ResourceManager.GetString("DisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Affichage de la position données dans schéma vanne.
        /// </summary>
        internal static string DisplayPositionDataOnValveScheme {
            get {
                return ResourceManager.GetString("DisplayPositionDataOnValveScheme", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La série est deja attachée à cet élément.
        /// </summary>
        internal static string DuplicateAttachedSeries {
            get {
                return ResourceManager.GetString("DuplicateAttachedSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de la série doit être unique pour l&apos;entité.
        /// </summary>
        internal static string DuplicateSpatialDataTimeSeries {
            get {
                return ResourceManager.GetString("DuplicateSpatialDataTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le nom de la série doit pas être redondant avec l&apos;entité.
        /// </summary>
        internal static string DuplicateSpatialDataTimeSeriesName {
            get {
                return ResourceManager.GetString("DuplicateSpatialDataTimeSeriesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contenu de colonne date vide pour une ou plusieurs lignes.
        /// </summary>
        internal static string EmptyDateContent {
            get {
                return ResourceManager.GetString("EmptyDateContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Contenu de colonne valeur est vide pour une ou plusieurs lignes.
        /// </summary>
        internal static string EmptyValueContent {
            get {
                return ResourceManager.GetString("EmptyValueContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activation.
        /// </summary>
        internal static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supporte un paramètre attaché .
        /// </summary>
        internal static string EnableAttachedSetting {
            get {
                return ResourceManager.GetString("EnableAttachedSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sélecteur de fonds.
        /// </summary>
        internal static string EnableBackgroundSelector {
            get {
                return ResourceManager.GetString("EnableBackgroundSelector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activer la purge observées.
        /// </summary>
        internal static string EnableForecastPurge {
            get {
                return ResourceManager.GetString("EnableForecastPurge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Activer la purge observées.
        /// </summary>
        internal static string EnableObservedPurge {
            get {
                return ResourceManager.GetString("EnableObservedPurge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vue.
        /// </summary>
        internal static string Entities {
            get {
                return ResourceManager.GetString("Entities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vue.
        /// </summary>
        internal static string Entity {
            get {
                return ResourceManager.GetString("Entity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Éléments.
        /// </summary>
        internal static string EntityList {
            get {
                return ResourceManager.GetString("EntityList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La série temporelle assignée à la sortie éligible ne contient aucune donnée. Veuillez vérifier que la série temporelle sélectionnée contient bien des données pour la période sélectionnée..
        /// </summary>
        internal static string ErrorEmptyTimeSeriesOutput {
            get {
                return ResourceManager.GetString("ErrorEmptyTimeSeriesOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Une ou plusieurs séries digest sont rattachées à une grille spatiale que vous devez redéfinir. Veuillez modifier la propriété Grille Spatiale..
        /// </summary>
        internal static string ErrorMessageSpatialGrid {
            get {
                return ResourceManager.GetString("ErrorMessageSpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La grille spatiale est nulle. Cette séries nécessite une grille spatiale rectangulaire..
        /// </summary>
        internal static string ErrorNoSpatialGrid {
            get {
                return ResourceManager.GetString("ErrorNoSpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Les options de publications des séries temporelles requièrent une grille spatiale rectangulaire..
        /// </summary>
        internal static string ErrorSpatialGridNotRectangular {
            get {
                return ResourceManager.GetString("ErrorSpatialGridNotRectangular", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Impossible de publier la série temporelle sortante. Veuillez vérifier le paramétrage de la série..
        /// </summary>
        internal static string ErrorTimeSeriesNotDefined {
            get {
                return ResourceManager.GetString("ErrorTimeSeriesNotDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La grille spatiale de la série temporelle ne peut pas être redéfinie : La séries possède au moins une série dérivée utilisée en publication, affectée à un digest ou bien en donnée d&apos;entrée pour au moins un traitement de donnée et référencée comme des séries supplémentaires..
        /// </summary>
        internal static string ErrorTimeSeriesSpatialGrid {
            get {
                return ResourceManager.GetString("ErrorTimeSeriesSpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le type de la grille spatiale n&apos;est pas correct..
        /// </summary>
        internal static string ErrorWrongTimeSeriesSpatialGrid {
            get {
                return ResourceManager.GetString("ErrorWrongTimeSeriesSpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Evénements.
        /// </summary>
        internal static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type d&apos;événement.
        /// </summary>
        internal static string EventType {
            get {
                return ResourceManager.GetString("EventType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Erreur de configuration dans la définition de la série topkapi..
        /// </summary>
        internal static string ExecutionFaultTimeSeries {
            get {
                return ResourceManager.GetString("ExecutionFaultTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Eléments du référentiel complémentaire.
        /// </summary>
        internal static string ExternalReferentialEntities {
            get {
                return ResourceManager.GetString("ExternalReferentialEntities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Elément du référentiel complémentaire.
        /// </summary>
        internal static string ExternalReferentialEntity {
            get {
                return ResourceManager.GetString("ExternalReferentialEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options complémentaire d&apos;affichage.
        /// </summary>
        internal static string ExtraDisplayOptions {
            get {
                return ResourceManager.GetString("ExtraDisplayOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options complémentaire d&apos;affichage de la série temporelle.
        /// </summary>
        internal static string ExtraDisplayOptionsTimeSeries {
            get {
                return ResourceManager.GetString("ExtraDisplayOptionsTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format de fichier.
        /// </summary>
        internal static string FileFormat {
            get {
                return ResourceManager.GetString("FileFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Filtre sur niveau de couche.
        /// </summary>
        internal static string FilterOnZIndex {
            get {
                return ResourceManager.GetString("FilterOnZIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Agrégations cumulées.
        /// </summary>
        internal static string ForecastAggregations {
            get {
                return ResourceManager.GetString("ForecastAggregations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prévision.
        /// </summary>
        internal static string ForecastCondition {
            get {
                return ResourceManager.GetString("ForecastCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Horizon de prévision.
        /// </summary>
        internal static string ForecastHorizon {
            get {
                return ResourceManager.GetString("ForecastHorizon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rétention des prévisions.
        /// </summary>
        internal static string ForecastRetention {
            get {
                return ResourceManager.GetString("ForecastRetention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format.
        /// </summary>
        internal static string Format {
            get {
                return ResourceManager.GetString("Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Formater la marque temporelle des prévisions.
        /// </summary>
        internal static string FormatTimeOfForecast {
            get {
                return ResourceManager.GetString("FormatTimeOfForecast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupe.
        /// </summary>
        internal static string GroupName {
            get {
                return ResourceManager.GetString("GroupName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupes de séries temporelles.
        /// </summary>
        internal static string Groups {
            get {
                return ResourceManager.GetString("Groups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ligne de description des colonnes attendus dans le fichier.
        /// </summary>
        internal static string HeaderLine {
            get {
                return ResourceManager.GetString("HeaderLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dans ce mode d&apos;import une ligne de description des colonnes doit être incluse dans le contenu..
        /// </summary>
        internal static string HeaderLineRequiredWithMnemonicSeries {
            get {
                return ResourceManager.GetString("HeaderLineRequiredWithMnemonicSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cacher les valeurs inférieures au seuil.
        /// </summary>
        internal static string HideLowerValues {
            get {
                return ResourceManager.GetString("HideLowerValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cacher les valeurs supérieures au seuil.
        /// </summary>
        internal static string HideUpperValues {
            get {
                return ResourceManager.GetString("HideUpperValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Horizon de prévision rétrospective.
        /// </summary>
        internal static string HindcastHorizon {
            get {
                return ResourceManager.GetString("HindcastHorizon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Durée de conservation pour les données historisée.
        /// </summary>
        internal static string HistoricDataRetentionDuration {
            get {
                return ResourceManager.GetString("HistoricDataRetentionDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum du chart des cumuls horaires.
        /// </summary>
        internal static string HourlyRainfallAccumulationChartMaximum {
            get {
                return ResourceManager.GetString("HourlyRainfallAccumulationChartMaximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inclure les enfants.
        /// </summary>
        internal static string IncludeChildren {
            get {
                return ResourceManager.GetString("IncludeChildren", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inclure les occurrences.
        /// </summary>
        internal static string IncludeOccurences {
            get {
                return ResourceManager.GetString("IncludeOccurences", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle d&apos;infiltration.
        /// </summary>
        internal static string InfiltrationModel {
            get {
                return ResourceManager.GetString("InfiltrationModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Configuration des données.
        /// </summary>
        internal static string InfluxGlobalSettings {
            get {
                return ResourceManager.GetString("InfluxGlobalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique de la séries supplémentaire.
        /// </summary>
        internal static string InfluxPeriodSpanUnit {
            get {
                return ResourceManager.GetString("InfluxPeriodSpanUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Initialisation.
        /// </summary>
        internal static string Initialization {
            get {
                return ResourceManager.GetString("Initialization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type du composant boucle.
        /// </summary>
        internal static string InputDataType {
            get {
                return ResourceManager.GetString("InputDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Variables.
        /// </summary>
        internal static string Inputs {
            get {
                return ResourceManager.GetString("Inputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Instantané.
        /// </summary>
        internal static string Instant {
            get {
                return ResourceManager.GetString("Instant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chart historique des intervalles inter-pluie (temps sec).
        /// </summary>
        internal static string IntervalChart {
            get {
                return ResourceManager.GetString("IntervalChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format de date invalide..
        /// </summary>
        internal static string InvalidDate {
            get {
                return ResourceManager.GetString("InvalidDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le flux ne contient pas suffisamment de lignes de texte à traiter..
        /// </summary>
        internal static string InvalidFileNotEnoughLines {
            get {
                return ResourceManager.GetString("InvalidFileNotEnoughLines", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La date de la ligne {0} est invalide.
        /// </summary>
        internal static string InvalidLineDate {
            get {
                return ResourceManager.GetString("InvalidLineDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La valeur de la ligne {0} est invalide.
        /// </summary>
        internal static string InvalidLineValue {
            get {
                return ResourceManager.GetString("InvalidLineValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ligne de début non valide..
        /// </summary>
        internal static string InvalidStartLine {
            get {
                return ResourceManager.GetString("InvalidStartLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur invalide.
        /// </summary>
        internal static string InvalidValue {
            get {
                return ResourceManager.GetString("InvalidValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Logarithmique.
        /// </summary>
        internal static string IsLogarithmic {
            get {
                return ResourceManager.GetString("IsLogarithmic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Principale.
        /// </summary>
        internal static string IsPrimary {
            get {
                return ResourceManager.GetString("IsPrimary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Masquer la colonne source dans l&apos;arbre.
        /// </summary>
        internal static string IsTypeColumnHidden {
            get {
                return ResourceManager.GetString("IsTypeColumnHidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clé.
        /// </summary>
        internal static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Niveau de couche.
        /// </summary>
        internal static string LayerLevel {
            get {
                return ResourceManager.GetString("LayerLevel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couches.
        /// </summary>
        internal static string Layers {
            get {
                return ResourceManager.GetString("Layers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le type de l&apos;entité liée à l&apos;événement ne correspond pas à la configuration la base de données..
        /// </summary>
        internal static string LinkedEntityMismatchType {
            get {
                return ResourceManager.GetString("LinkedEntityMismatchType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chargement en cours....
        /// </summary>
        internal static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Boucles.
        /// </summary>
        internal static string Loops {
            get {
                return ResourceManager.GetString("Loops", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil bas.
        /// </summary>
        internal static string LowerThreshold {
            get {
                return ResourceManager.GetString("LowerThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil inférieur de valeur.
        /// </summary>
        internal static string LowerValueThreshold {
            get {
                return ResourceManager.GetString("LowerValueThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de carte.
        /// </summary>
        internal static string MapLayer {
            get {
                return ResourceManager.GetString("MapLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupe pour les couches de carte.
        /// </summary>
        internal static string MapLayerGroup {
            get {
                return ResourceManager.GetString("MapLayerGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum.
        /// </summary>
        internal static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Horizon de prévision.
        /// </summary>
        internal static string MaxForecastTime {
            get {
                return ResourceManager.GetString("MaxForecastTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum.
        /// </summary>
        internal static string Maximum {
            get {
                return ResourceManager.GetString("Maximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Résolution maximum du rendu.
        /// </summary>
        internal static string MaximumBitmapResolution {
            get {
                return ResourceManager.GetString("MaximumBitmapResolution", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Le maximum doit être plus grand que le minimum..
        /// </summary>
        internal static string MaximumMustBeGreaterThanMinimum {
            get {
                return ResourceManager.GetString("MaximumMustBeGreaterThanMinimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Minimum.
        /// </summary>
        internal static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Minimum.
        /// </summary>
        internal static string Minimum {
            get {
                return ResourceManager.GetString("Minimum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur plus grande que..
        /// </summary>
        internal static string MustBeGreaterError {
            get {
                return ResourceManager.GetString("MustBeGreaterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Au moins une valeur de la légende le composant boucle doit contenir une couleur..
        /// </summary>
        internal static string MustHaveOneColorValue {
            get {
                return ResourceManager.GetString("MustHaveOneColorValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom.
        /// </summary>
        internal static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à NetCDF (*.nc).
        /// </summary>
        internal static string NetCDF {
            get {
                return ResourceManager.GetString("NetCDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Irréversible.
        /// </summary>
        internal static string NoCache {
            get {
                return ResourceManager.GetString("NoCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rétention des observations.
        /// </summary>
        internal static string ObservedRetention {
            get {
                return ResourceManager.GetString("ObservedRetention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Url pour la connexion du simulateur offline.
        /// </summary>
        internal static string OfflineSimulationUrl {
            get {
                return ResourceManager.GetString("OfflineSimulationUrl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seul les postes sources de type &apos;Fichier de valeurs (csv)&apos; sont supportés..
        /// </summary>
        internal static string OnlyDataImportSourcesSupported {
            get {
                return ResourceManager.GetString("OnlyDataImportSourcesSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle de couleur des modes de fonctionnement.
        /// </summary>
        internal static string OperatingModeColorScale {
            get {
                return ResourceManager.GetString("OperatingModeColorScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Optimisation du stockage des résultats de calcul sur la machine host.
        /// </summary>
        internal static string OptimizeResultsStorage {
            get {
                return ResourceManager.GetString("OptimizeResultsStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique optionnel de l&apos;objet à publier.
        /// </summary>
        internal static string OptionalDisplayName {
            get {
                return ResourceManager.GetString("OptionalDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Propriétaire.
        /// </summary>
        internal static string Owner {
            get {
                return ResourceManager.GetString("Owner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Eléments propriétaire de la série.
        /// </summary>
        internal static string OwnerEntity {
            get {
                return ResourceManager.GetString("OwnerEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clé de recherche (Identifiant mnémonique).
        /// </summary>
        internal static string OwnerIdentifier {
            get {
                return ResourceManager.GetString("OwnerIdentifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeurs du tag.
        /// </summary>
        internal static string OwnerTagValue {
            get {
                return ResourceManager.GetString("OwnerTagValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres.
        /// </summary>
        internal static string Parameters {
            get {
                return ResourceManager.GetString("Parameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Elements participant à l&apos;indicateur.
        /// </summary>
        internal static string PerformanceTimeSeries {
            get {
                return ResourceManager.GetString("PerformanceTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Serie temporelle homogène utilisée comme référence..
        /// </summary>
        internal static string PerformanceTimeSeriesDataSource {
            get {
                return ResourceManager.GetString("PerformanceTimeSeriesDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnemonique de traduction dans le service .
        /// </summary>
        internal static string PerformanceTimeSeriesName {
            get {
                return ResourceManager.GetString("PerformanceTimeSeriesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres du pluviomètre.
        /// </summary>
        internal static string PluviometerSettings {
            get {
                return ResourceManager.GetString("PluviometerSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cache Proactif.
        /// </summary>
        internal static string ProActiveCache {
            get {
                return ResourceManager.GetString("ProActiveCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Clé de publication.
        /// </summary>
        internal static string PublicApiKey {
            get {
                return ResourceManager.GetString("PublicApiKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Publication.
        /// </summary>
        internal static string Publication {
            get {
                return ResourceManager.GetString("Publication", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Graphique.
        /// </summary>
        internal static string PublicationChart {
            get {
                return ResourceManager.GetString("PublicationChart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Zone horizontale.
        /// </summary>
        internal static string PublicationChartHorizontalArea {
            get {
                return ResourceManager.GetString("PublicationChartHorizontalArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Page.
        /// </summary>
        internal static string PublicationChartPage {
            get {
                return ResourceManager.GetString("PublicationChartPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string PublicationChartTimeSeries {
            get {
                return ResourceManager.GetString("PublicationChartTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Symbole de la série temporelle.
        /// </summary>
        internal static string PublicationChartTimeSeriesSymbol {
            get {
                return ResourceManager.GetString("PublicationChartTimeSeriesSymbol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Axe vertical.
        /// </summary>
        internal static string PublicationChartVerticalAxis {
            get {
                return ResourceManager.GetString("PublicationChartVerticalAxis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Courriel.
        /// </summary>
        internal static string PublicationMailMessage {
            get {
                return ResourceManager.GetString("PublicationMailMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom du fichier.
        /// </summary>
        internal static string PublicationNameTemplate {
            get {
                return ResourceManager.GetString("PublicationNameTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rapports.
        /// </summary>
        internal static string PublicationReports {
            get {
                return ResourceManager.GetString("PublicationReports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Rapport.
        /// </summary>
        internal static string PublicationReportsItem {
            get {
                return ResourceManager.GetString("PublicationReportsItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dépôt.
        /// </summary>
        internal static string PublicationRepository {
            get {
                return ResourceManager.GetString("PublicationRepository", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à FTP.
        /// </summary>
        internal static string PublicationRepositoryFtp {
            get {
                return ResourceManager.GetString("PublicationRepositoryFtp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Répertoire local.
        /// </summary>
        internal static string PublicationRepositoryLocalDirectory {
            get {
                return ResourceManager.GetString("PublicationRepositoryLocalDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Courriel.
        /// </summary>
        internal static string PublicationRepositoryMail {
            get {
                return ResourceManager.GetString("PublicationRepositoryMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à SFTP.
        /// </summary>
        internal static string PublicationRepositorySFtp {
            get {
                return ResourceManager.GetString("PublicationRepositorySFtp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeurs.
        /// </summary>
        internal static string PublicationScalarTimeSeries {
            get {
                return ResourceManager.GetString("PublicationScalarTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sortie.
        /// </summary>
        internal static string PublicationScalarTimeSeriesOutput {
            get {
                return ResourceManager.GetString("PublicationScalarTimeSeriesOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à La série n&apos;est pas de type valeurs, le type accepté est champ spatial prévision ou champ spatial..
        /// </summary>
        internal static string PublicationScalarTimeSeriesTopkapiSupportsOnlyObserved {
            get {
                return ResourceManager.GetString("PublicationScalarTimeSeriesTopkapiSupportsOnlyObserved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Champ.
        /// </summary>
        internal static string PublicationSpatialTimeSeries {
            get {
                return ResourceManager.GetString("PublicationSpatialTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sortie.
        /// </summary>
        internal static string PublicationSpatialTimeSeriesOutput {
            get {
                return ResourceManager.GetString("PublicationSpatialTimeSeriesOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Conversion en NetCDF.
        /// </summary>
        internal static string PublicationSpatialTimeSeriesToNetCDF {
            get {
                return ResourceManager.GetString("PublicationSpatialTimeSeriesToNetCDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options.
        /// </summary>
        internal static string PublicationTimeSeriesItemBase {
            get {
                return ResourceManager.GetString("PublicationTimeSeriesItemBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Web API.
        /// </summary>
        internal static string PublicationWebApi {
            get {
                return ResourceManager.GetString("PublicationWebApi", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle d&apos;estimation de débit de pompage.
        /// </summary>
        internal static string PumpingFlowEstimationModel {
            get {
                return ResourceManager.GetString("PumpingFlowEstimationModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Purge.
        /// </summary>
        internal static string Purge {
            get {
                return ResourceManager.GetString("Purge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Purge - Stratégie personalisée.
        /// </summary>
        internal static string PurgeCustomStrategy {
            get {
                return ResourceManager.GetString("PurgeCustomStrategy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle applicables (max 5 modèles).
        /// </summary>
        internal static string PurgeCustomStrategyApplicableModels {
            get {
                return ResourceManager.GetString("PurgeCustomStrategyApplicableModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons acquis (valeurs).
        /// </summary>
        internal static string PurgeStrategyAcquiredScalarData {
            get {
                return ResourceManager.GetString("PurgeStrategyAcquiredScalarData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons acquis (spatial).
        /// </summary>
        internal static string PurgeStrategyAcquiredSpatialData {
            get {
                return ResourceManager.GetString("PurgeStrategyAcquiredSpatialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons calculés (valeurs).
        /// </summary>
        internal static string PurgeStrategyComputedScalarData {
            get {
                return ResourceManager.GetString("PurgeStrategyComputedScalarData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons calculés (spatial).
        /// </summary>
        internal static string PurgeStrategyComputedSpatialData {
            get {
                return ResourceManager.GetString("PurgeStrategyComputedSpatialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stratégies de purges personalisées (valeurs).
        /// </summary>
        internal static string PurgeStrategyCustomPurgeStrategies {
            get {
                return ResourceManager.GetString("PurgeStrategyCustomPurgeStrategies", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Stratégie de purge.
        /// </summary>
        internal static string PurgeStrategyItem {
            get {
                return ResourceManager.GetString("PurgeStrategyItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons de prévisions (valeurs).
        /// </summary>
        internal static string PurgeStrategyModelScalarData {
            get {
                return ResourceManager.GetString("PurgeStrategyModelScalarData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons de prévisions (spatial).
        /// </summary>
        internal static string PurgeStrategyModelSpatialData {
            get {
                return ResourceManager.GetString("PurgeStrategyModelSpatialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons (valeurs).
        /// </summary>
        internal static string PurgeStrategyScalarData {
            get {
                return ResourceManager.GetString("PurgeStrategyScalarData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echantillons (spatial).
        /// </summary>
        internal static string PurgeStrategySpatialData {
            get {
                return ResourceManager.GetString("PurgeStrategySpatialData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Dimension du symbole.
        /// </summary>
        internal static string PushpinSize {
            get {
                return ResourceManager.GetString("PushpinSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Grandeurs.
        /// </summary>
        internal static string Quantities {
            get {
                return ResourceManager.GetString("Quantities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type de valeur.
        /// </summary>
        internal static string QueryType {
            get {
                return ResourceManager.GetString("QueryType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Maximum du chart de l&apos;intensité pluviométrique.
        /// </summary>
        internal static string RainfallIntensityChartMaximum {
            get {
                return ResourceManager.GetString("RainfallIntensityChartMaximum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres pour le stockage des valeurs de pluie.
        /// </summary>
        internal static string RainSettingsStorageOptions {
            get {
                return ResourceManager.GetString("RainSettingsStorageOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Données brutes.
        /// </summary>
        internal static string Raw {
            get {
                return ResourceManager.GetString("Raw", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chemin d&apos;accès.
        /// </summary>
        internal static string ReportBase {
            get {
                return ResourceManager.GetString("ReportBase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Evénements.
        /// </summary>
        internal static string ReportEventListDataSet {
            get {
                return ResourceManager.GetString("ReportEventListDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Eléments utilisés pour lister les évenements.
        /// </summary>
        internal static string ReportEventListDataSetInput {
            get {
                return ResourceManager.GetString("ReportEventListDataSetInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Occurrences des événements.
        /// </summary>
        internal static string ReportEventOccurencesDataSet {
            get {
                return ResourceManager.GetString("ReportEventOccurencesDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Liste des pluviomètres et pluies extrêmes.
        /// </summary>
        internal static string ReportRainEventDataSet {
            get {
                return ResourceManager.GetString("ReportRainEventDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle.
        /// </summary>
        internal static string ReportTemplateName {
            get {
                return ResourceManager.GetString("ReportTemplateName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sortie du service des séries temporelles.
        /// </summary>
        internal static string ReportTimeSeriesDataSet {
            get {
                return ResourceManager.GetString("ReportTimeSeriesDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Eléments utilisés pour l&apos;export du service des séries temporelles.
        /// </summary>
        internal static string ReportTimeSeriesDataSetInput {
            get {
                return ResourceManager.GetString("ReportTimeSeriesDataSetInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choix de la grandeur.
        /// </summary>
        internal static string ReportTimeSeriesDataSetType {
            get {
                return ResourceManager.GetString("ReportTimeSeriesDataSetType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sortie du service des séries spatiales.
        /// </summary>
        internal static string ReportTimeSeriesSpatialDataSet {
            get {
                return ResourceManager.GetString("ReportTimeSeriesSpatialDataSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Inverser le sens des couleurs.
        /// </summary>
        internal static string ReverseScale {
            get {
                return ResourceManager.GetString("ReverseScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Exécuter l&apos;analyse au démarrage du service.
        /// </summary>
        internal static string RunImmediatelyAfterStartup {
            get {
                return ResourceManager.GetString("RunImmediatelyAfterStartup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ne stocker les données que si elles ont changées.
        /// </summary>
        internal static string SaveResultOnlyIfValueChange {
            get {
                return ResourceManager.GetString("SaveResultOnlyIfValueChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séries temporelles.
        /// </summary>
        internal static string ScalarTimeSeries {
            get {
                return ResourceManager.GetString("ScalarTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeurs de l&apos;échelle.
        /// </summary>
        internal static string ScaleValues {
            get {
                return ResourceManager.GetString("ScaleValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Chaque valeur de la légende doit avoir une valeur de couleur valide..
        /// </summary>
        internal static string ScaleValuesMustHaveAColorId {
            get {
                return ResourceManager.GetString("ScaleValuesMustHaveAColorId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Calendrier.
        /// </summary>
        internal static string Scheduler {
            get {
                return ResourceManager.GetString("Scheduler", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Noms des séries.
        /// </summary>
        internal static string Series {
            get {
                return ResourceManager.GetString("Series", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type de série non supporté..
        /// </summary>
        internal static string SeriesTypeNotSupported {
            get {
                return ResourceManager.GetString("SeriesTypeNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Paramètres.
        /// </summary>
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle de simulation.
        /// </summary>
        internal static string SimulationTemplate {
            get {
                return ResourceManager.GetString("SimulationTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Modèle de simulation.
        /// </summary>
        internal static string SimulationTemplateLoop {
            get {
                return ResourceManager.GetString("SimulationTemplateLoop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Option.
        /// </summary>
        internal static string SimulationTemplateSeriesOption {
            get {
                return ResourceManager.GetString("SimulationTemplateSeriesOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Options.
        /// </summary>
        internal static string SimulationTemplateSeriesOptions {
            get {
                return ResourceManager.GetString("SimulationTemplateSeriesOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier source.
        /// </summary>
        internal static string SourceName {
            get {
                return ResourceManager.GetString("SourceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Grille spatiale.
        /// </summary>
        internal static string SpatialGrid {
            get {
                return ResourceManager.GetString("SpatialGrid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séries temporelles spatiales.
        /// </summary>
        internal static string SpatialTimeSeries {
            get {
                return ResourceManager.GetString("SpatialTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séries utilisées par la couche.
        /// </summary>
        internal static string SpatialTimeSeriesReference {
            get {
                return ResourceManager.GetString("SpatialTimeSeriesReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche raster WMS.
        /// </summary>
        internal static string SpatialWmsRasterLayer {
            get {
                return ResourceManager.GetString("SpatialWmsRasterLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Cache.
        /// </summary>
        internal static string SpatialWmsRasterLayerCache {
            get {
                return ResourceManager.GetString("SpatialWmsRasterLayerCache", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Ligne de début des données.
        /// </summary>
        internal static string StartLine {
            get {
                return ResourceManager.GetString("StartLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Somme.
        /// </summary>
        internal static string Sum {
            get {
                return ResourceManager.GetString("Sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Tâches.
        /// </summary>
        internal static string Tasks {
            get {
                return ResourceManager.GetString("Tasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Echelle de couleur pour les seuils.
        /// </summary>
        internal static string ThresholdColorScale {
            get {
                return ResourceManager.GetString("ThresholdColorScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Certains seuils ne sont pas référencé dans l&apos;échelle de couleur requise pour l&apos;affichage.
        /// </summary>
        internal static string ThresholdColorScaleNotReferenced {
            get {
                return ResourceManager.GetString("ThresholdColorScaleNotReferenced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeurs de l&apos;échelle de couleur pour les seuils.
        /// </summary>
        internal static string ThresholdColorScaleValues {
            get {
                return ResourceManager.GetString("ThresholdColorScaleValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de tuiles.
        /// </summary>
        internal static string TileBaseLayer {
            get {
                return ResourceManager.GetString("TileBaseLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Parameters (optionnels).
        /// </summary>
        internal static string TileBaseLayerParameter {
            get {
                return ResourceManager.GetString("TileBaseLayerParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de tuiles image.
        /// </summary>
        internal static string TileImageLayer {
            get {
                return ResourceManager.GetString("TileImageLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string TimeSeries {
            get {
                return ResourceManager.GetString("TimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Groupe de séries temporelles.
        /// </summary>
        internal static string TimeSeriesGroup {
            get {
                return ResourceManager.GetString("TimeSeriesGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string TimeSeriesName {
            get {
                return ResourceManager.GetString("TimeSeriesName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Choisir la plage de prévision.
        /// </summary>
        internal static string TimeSeriesSimulationOption {
            get {
                return ResourceManager.GetString("TimeSeriesSimulationOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Sans les prévisions.
        /// </summary>
        internal static string TimeSeriesSimulationOptionNoForecast {
            get {
                return ResourceManager.GetString("TimeSeriesSimulationOptionNoForecast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à N&apos;utilise pas les plages de prévision.
        /// </summary>
        internal static string TimeSeriesSimulationOptionNone {
            get {
                return ResourceManager.GetString("TimeSeriesSimulationOptionNone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Avec les prévisions parfaites.
        /// </summary>
        internal static string TimeSeriesSimulationOptionPerfectForecast {
            get {
                return ResourceManager.GetString("TimeSeriesSimulationOptionPerfectForecast", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Synchronisation des séries temporelles.
        /// </summary>
        internal static string TimeSeriesSynchronizationTask {
            get {
                return ResourceManager.GetString("TimeSeriesSynchronizationTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string TimeSeriesTrigger {
            get {
                return ResourceManager.GetString("TimeSeriesTrigger", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Whitelist des mnemonics autorisées.
        /// </summary>
        internal static string TimeSeriesWhitelist {
            get {
                return ResourceManager.GetString("TimeSeriesWhitelist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pas de temps.
        /// </summary>
        internal static string TimeStep {
            get {
                return ResourceManager.GetString("TimeStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Offset du pas de temps.
        /// </summary>
        internal static string TimeStepOffset {
            get {
                return ResourceManager.GetString("TimeStepOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fuseau horaire.
        /// </summary>
        internal static string TimeZone {
            get {
                return ResourceManager.GetString("TimeZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fichier texte Topkapi (txyz, tyxz, tzyx, txzy, etc.).
        /// </summary>
        internal static string TopkapiTextFile {
            get {
                return ResourceManager.GetString("TopkapiTextFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à txyz (Usagers, Topkapi β, RJS, Kaleidoscope).
        /// </summary>
        internal static string txyz {
            get {
                return ResourceManager.GetString("txyz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Type.
        /// </summary>
        internal static string Type {
            get {
                return ResourceManager.GetString("Type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à tyxz (Usagers, Electris).
        /// </summary>
        internal static string tyxz {
            get {
                return ResourceManager.GetString("tyxz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à tzyx (Usagers, Entreposage EM2S).
        /// </summary>
        internal static string tzyx {
            get {
                return ResourceManager.GetString("tzyx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à K existe déjà dans la base de donnée.
        /// </summary>
        internal static string UniqueConstraintMessage {
            get {
                return ResourceManager.GetString("UniqueConstraintMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unité.
        /// </summary>
        internal static string Unit {
            get {
                return ResourceManager.GetString("Unit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Unités.
        /// </summary>
        internal static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil haut.
        /// </summary>
        internal static string UpperThreshold {
            get {
                return ResourceManager.GetString("UpperThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil supérieur de valeur.
        /// </summary>
        internal static string UpperValueThreshold {
            get {
                return ResourceManager.GetString("UpperValueThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Url.
        /// </summary>
        internal static string Url {
            get {
                return ResourceManager.GetString("Url", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utiliser la compression maximale.
        /// </summary>
        internal static string UseMaximumCompression {
            get {
                return ResourceManager.GetString("UseMaximumCompression", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Corps du message.
        /// </summary>
        internal static string UserMessageBody {
            get {
                return ResourceManager.GetString("UserMessageBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Texte du message, accepte un nombre illimité de trames d&apos;accès pour les référence à une valeur série (exemple pour un référentiel OpenStreetMap CL2LVL1(_URV)[Shared/Building/BuildingId/Hydraulicity/Appartment/EDTaskIntervalList/Taxons/OpenStreetMap(/Street/MaxDisplayLevel)]).
        /// </summary>
        internal static string UserMessageBodyInput {
            get {
                return ResourceManager.GetString("UserMessageBodyInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Format du message.
        /// </summary>
        internal static string UserMessageBodyInputType {
            get {
                return ResourceManager.GetString("UserMessageBodyInputType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Utiliser le pas de temps.
        /// </summary>
        internal static string UseTimeStep {
            get {
                return ResourceManager.GetString("UseTimeStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valide.
        /// </summary>
        internal static string Valid {
            get {
                return ResourceManager.GetString("Valid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Durée validité maximale.
        /// </summary>
        internal static string ValidDaysThreshold {
            get {
                return ResourceManager.GetString("ValidDaysThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Validité.
        /// </summary>
        internal static string Validity {
            get {
                return ResourceManager.GetString("Validity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Valeur.
        /// </summary>
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Index de colonne de la valeur introuvable.
        /// </summary>
        internal static string ValueColumnIndexNotFound {
            get {
                return ResourceManager.GetString("ValueColumnIndexNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique.
        /// </summary>
        internal static string ValueColumnMnemonic {
            get {
                return ResourceManager.GetString("ValueColumnMnemonic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Mnémonique de colonne de la valeur introuvable.
        /// </summary>
        internal static string ValueColumnMnemonicNotFound {
            get {
                return ResourceManager.GetString("ValueColumnMnemonicNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Séries de valeurs.
        /// </summary>
        internal static string ValueColumnNumber {
            get {
                return ResourceManager.GetString("ValueColumnNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Nom du tag.
        /// </summary>
        internal static string VariableName {
            get {
                return ResourceManager.GetString("VariableName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de tuiles vectorielles.
        /// </summary>
        internal static string VectorTileLayer {
            get {
                return ResourceManager.GetString("VectorTileLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vitesse.
        /// </summary>
        internal static string Velocity {
            get {
                return ResourceManager.GetString("Velocity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil d&apos;attention maximum.
        /// </summary>
        internal static string WarningMaxThreshold {
            get {
                return ResourceManager.GetString("WarningMaxThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Seuil d&apos;attention minimum.
        /// </summary>
        internal static string WarningMinThreshold {
            get {
                return ResourceManager.GetString("WarningMinThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche WMS.
        /// </summary>
        internal static string WmsLayer {
            get {
                return ResourceManager.GetString("WmsLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche WMTS.
        /// </summary>
        internal static string WmtsLayer {
            get {
                return ResourceManager.GetString("WmtsLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Xml.
        /// </summary>
        internal static string Xml {
            get {
                return ResourceManager.GetString("Xml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à xytz (RJS, Kaleidoscope, Electris, Topkapi β).
        /// </summary>
        internal static string xytz {
            get {
                return ResourceManager.GetString("xytz", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Couche de tuiles XYZ.
        /// </summary>
        internal static string XYZLayer {
            get {
                return ResourceManager.GetString("XYZLayer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à xyzt (Rubens).
        /// </summary>
        internal static string xyzt {
            get {
                return ResourceManager.GetString("xyzt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Niveau de couche.
        /// </summary>
        internal static string ZIndexLevel {
            get {
                return ResourceManager.GetString("ZIndexLevel", resourceCulture);
            }
        }
    }
}
