namespace FendaVia.Influx.TimeSeries {
    using System;
    
    
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres choses, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // via un outil tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TimeSeriesResourcesUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TimeSeriesResourcesUI() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager, mise en cache, utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.TimeSeries.TimeSeriesResourcesUI", typeof(TimeSeriesResourcesUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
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
        ///   Recherche une chaîne localisée semblable à &apos;Charge&apos;.
        /// </summary>
        internal static string AcquiredDataSource {
            get {
                return ResourceManager.GetString("AcquiredDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Type d&apos;agrégation&apos;.
        /// </summary>
        internal static string AggregateType {
            get {
                return ResourceManager.GetString("AggregateType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Fonction d&apos;agrégation&apos;.
        /// </summary>
        internal static string AggregationFunction {
            get {
                return ResourceManager.GetString("AggregationFunction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Période&apos;.
        /// </summary>
        internal static string AggregationPeriod {
            get {
                return ResourceManager.GetString("AggregationPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Au moins deux séries temporelles sont requises.&apos;.
        /// </summary>
        internal static string AtLeastTwoTimeSeriesAreRequired {
            get {
                return ResourceManager.GetString("AtLeastTwoTimeSeriesAreRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Moyenne&apos;.
        /// </summary>
        internal static string Avg {
            get {
                return ResourceManager.GetString("Avg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Cartesien&apos;.
        /// </summary>
        internal static string Cartesian {
            get {
                return ResourceManager.GetString("Cartesian", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode du conversion cartesien vers vecteur.&apos;.
        /// </summary>
        internal static string CartesianToVectorInstantMethod {
            get {
                return ResourceManager.GetString("CartesianToVectorInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Plage de cellules&apos;.
        /// </summary>
        internal static string CellsFilter {
            get {
                return ResourceManager.GetString("CellsFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Centre du cercle&apos;.
        /// </summary>
        internal static string CircleCenter {
            get {
                return ResourceManager.GetString("CircleCenter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Longueur du rayon du cercle&apos;.
        /// </summary>
        internal static string CircleRayLength {
            get {
                return ResourceManager.GetString("CircleRayLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Période de calcul&apos;.
        /// </summary>
        internal static string ComputePeriod {
            get {
                return ResourceManager.GetString("ComputePeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Condition&apos;.
        /// </summary>
        internal static string Condition {
            get {
                return ResourceManager.GetString("Condition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Conditions&apos;.
        /// </summary>
        internal static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Seuil de continuité&apos;.
        /// </summary>
        internal static string ContinuityThreshold {
            get {
                return ResourceManager.GetString("ContinuityThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Convention des angles&apos;.
        /// </summary>
        internal static string Convention {
            get {
                return ResourceManager.GetString("Convention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Décalage&apos;.
        /// </summary>
        internal static string DataOffset {
            get {
                return ResourceManager.GetString("DataOffset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Estimé&apos;.
        /// </summary>
        internal static string DataSampleStatusEstimated {
            get {
                return ResourceManager.GetString("DataSampleStatusEstimated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Acquis&apos;.
        /// </summary>
        internal static string DataSampleStatusRaw {
            get {
                return ResourceManager.GetString("DataSampleStatusRaw", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Donnée reconstituée&apos;.
        /// </summary>
        internal static string DataSampleStatusReconstructed {
            get {
                return ResourceManager.GetString("DataSampleStatusReconstructed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Saisie par l&apos;utilisateur&apos;.
        /// </summary>
        internal static string DataSampleStatusUser {
            get {
                return ResourceManager.GetString("DataSampleStatusUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Echelle&apos;.
        /// </summary>
        internal static string DataScale {
            get {
                return ResourceManager.GetString("DataScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Erreur sur le multiplieur&apos;.
        /// </summary>
        internal static string DataScaleError {
            get {
                return ResourceManager.GetString("DataScaleError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Type de donnée&apos;.
        /// </summary>
        internal static string DataType {
            get {
                return ResourceManager.GetString("DataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Unité&apos;.
        /// </summary>
        internal static string DataUnit {
            get {
                return ResourceManager.GetString("DataUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;L&apos;unité de la grandeur physique est manquante&apos;.
        /// </summary>
        internal static string DataUnitMissing {
            get {
                return ResourceManager.GetString("DataUnitMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur par défaut&apos;.
        /// </summary>
        internal static string DefaultValue {
            get {
                return ResourceManager.GetString("DefaultValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Délai de détection&apos;.
        /// </summary>
        internal static string DetectionDelay {
            get {
                return ResourceManager.GetString("DetectionDelay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Les dimensions des entrées doivent toutes être identiques&apos;.
        /// </summary>
        internal static string DimensionDifferent {
            get {
                return ResourceManager.GetString("DimensionDifferent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Condition&apos;.
        /// </summary>
        internal static string DisplayCondition {
            get {
                return ResourceManager.GetString("DisplayCondition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Comparaison d&apos;une série temporelle&apos;.
        /// </summary>
        internal static string DisplayConditionTimeSeries {
            get {
                return ResourceManager.GetString("DisplayConditionTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Comparaison d&apos;une valeur&apos;.
        /// </summary>
        internal static string DisplayConditionValue {
            get {
                return ResourceManager.GetString("DisplayConditionValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeurs des séries est vide&apos;.
        /// </summary>
        internal static string EmptyDataSource {
            get {
                return ResourceManager.GetString("EmptyDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Date de fin&apos;.
        /// </summary>
        internal static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entité&apos;.
        /// </summary>
        internal static string Entity {
            get {
                return ResourceManager.GetString("Entity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre&apos;.
        /// </summary>
        internal static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Rayon du filtre cercle&apos;.
        /// </summary>
        internal static string FilterCircleRadius {
            get {
                return ResourceManager.GetString("FilterCircleRadius", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtrer sur Z&apos;.
        /// </summary>
        internal static string FilterOnZIndex {
            get {
                return ResourceManager.GetString("FilterOnZIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Triggered par time series&apos;.
        /// </summary>
        internal static string ForecastConditionThresholdName {
            get {
                return ResourceManager.GetString("ForecastConditionThresholdName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Elle implique l&apos;existence de projection, il faut observer ET prédire avant ce déclenchement&apos;.
        /// </summary>
        internal static string ForecastConditionThresholdWarning {
            get {
                return ResourceManager.GetString("ForecastConditionThresholdWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle du débit de l&apos;ouvrage.&apos;.
        /// </summary>
        internal static string GateFlow {
            get {
                return ResourceManager.GetString("GateFlow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Es position of the gate [m]&apos;.
        /// </summary>
        internal static string GatePositionTimeSeries {
            get {
                return ResourceManager.GetString("GatePositionTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Zone géographique&apos;.
        /// </summary>
        internal static string GeographicArea {
            get {
                return ResourceManager.GetString("GeographicArea", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Supérieur ou égal&apos;.
        /// </summary>
        internal static string GreaterOrEqual {
            get {
                return ResourceManager.GetString("GreaterOrEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Condition de déclenchement pour donnée prédite&apos;.
        /// </summary>
        internal static string HasForecastData {
            get {
                return ResourceManager.GetString("HasForecastData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Condition de déclenchement pour donnée prédite&apos;.
        /// </summary>
        internal static string HasForecastDataName {
            get {
                return ResourceManager.GetString("HasForecastDataName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Il faut que le NodeCompute soit déclenché par la lecture de la ThresholdCondition, autrement dit, que la ThresholdCondition soit l&apos;entrée d&apos;une SerieExtension de calcul avec ComputeDependancyOptions.ThisSerieCausesComputations. Pour ce faire, il faut récupérer le risque sur la méthode AddInputSerieIds du ConfigurationServiceBuilder comme faisant partie des entrées de la série. Attention, lorsqu&apos;on effectue une extension sur une SerieExtension, il faut récupérer tous les inputsSerieIds&apos;.
        /// </summary>
        internal static string HasForecastDataWarning {
            get {
                return ResourceManager.GetString("HasForecastDataWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entrée&apos;.
        /// </summary>
        internal static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Type de données d&apos;entrée&apos;.
        /// </summary>
        internal static string InputDataType {
            get {
                return ResourceManager.GetString("InputDataType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Input wind direction time serie&apos;.
        /// </summary>
        internal static string InputDirectionTimeSeries {
            get {
                return ResourceManager.GetString("InputDirectionTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;La grille d&apos;entrée doit être valide&apos;.
        /// </summary>
        internal static string InputGridMustBeValid {
            get {
                return ResourceManager.GetString("InputGridMustBeValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Input wind force time serie &quot;&quot;.
        /// </summary>
        internal static string InputModulusTimeSeries {
            get {
                return ResourceManager.GetString("InputModulusTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entrées&apos;.
        /// </summary>
        internal static string Inputs {
            get {
                return ResourceManager.GetString("Inputs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Les entrées doivent toutes être définies&apos;.
        /// </summary>
        internal static string InputsAreRequired {
            get {
                return ResourceManager.GetString("InputsAreRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Input time serie &quot;&quot;.
        /// </summary>
        internal static string InputTimeSeries {
            get {
                return ResourceManager.GetString("InputTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entrée X&apos;.
        /// </summary>
        internal static string InputX {
            get {
                return ResourceManager.GetString("InputX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entrée Y&apos;.
        /// </summary>
        internal static string InputY {
            get {
                return ResourceManager.GetString("InputY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Integral&apos;.
        /// </summary>
        internal static string Integral {
            get {
                return ResourceManager.GetString("Integral", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Base de méthode pour le calcul d&apos;intégration/d&apos;agrégation par une valeur pondérée&apos;.
        /// </summary>
        internal static string IntegralAndWeightedMeanBaseMethod {
            get {
                return ResourceManager.GetString("IntegralAndWeightedMeanBaseMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Intégré sur la période&apos;.
        /// </summary>
        internal static string IntegralName {
            get {
                return ResourceManager.GetString("IntegralName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Il s&apos;agit d&apos;une intégration de données sur un intervalle de calcul défini.&apos;.
        /// </summary>
        internal static string IntegralWarning {
            get {
                return ResourceManager.GetString("IntegralWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;La durée n&apos;est pas un multiple du pas de donnée de la série d&apos;entrée&apos;.
        /// </summary>
        internal static string InvalidThresholdPeriod {
            get {
                return ResourceManager.GetString("InvalidThresholdPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Inversé&apos;.
        /// </summary>
        internal static string Invert {
            get {
                return ResourceManager.GetString("Invert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entité isohyète pluvial&apos;.
        /// </summary>
        internal static string IsohyetInputEntity {
            get {
                return ResourceManager.GetString("IsohyetInputEntity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle isohyète pluviales au format vectoriel&apos;.
        /// </summary>
        internal static string IsohyetInputTimeSeries {
            get {
                return ResourceManager.GetString("IsohyetInputTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Limite de prolongation&apos;.
        /// </summary>
        internal static string LimitProlongationPeriod {
            get {
                return ResourceManager.GetString("LimitProlongationPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Localisation&apos;.
        /// </summary>
        internal static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Inférieur ou égal&apos;.
        /// </summary>
        internal static string LowerOrEqual {
            get {
                return ResourceManager.GetString("LowerOrEqual", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Manuelle&apos;.
        /// </summary>
        internal static string ManualDataSource {
            get {
                return ResourceManager.GetString("ManualDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Manuelle en table&apos;.
        /// </summary>
        internal static string ManualTableDataSource {
            get {
                return ResourceManager.GetString("ManualTableDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Max&apos;.
        /// </summary>
        internal static string Max {
            get {
                return ResourceManager.GetString("Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Longueur maximale des données&apos;.
        /// </summary>
        internal static string MaximumAgeOfTheData {
            get {
                return ResourceManager.GetString("MaximumAgeOfTheData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur maximale&apos;.
        /// </summary>
        internal static string MaximumValue {
            get {
                return ResourceManager.GetString("MaximumValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Max ouverture de l&apos;ouvrage.&apos;.
        /// </summary>
        internal static string MaxOpening {
            get {
                return ResourceManager.GetString("MaxOpening", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Période trop grande&apos;.
        /// </summary>
        internal static string MaxOutOfPeriodRange {
            get {
                return ResourceManager.GetString("MaxOutOfPeriodRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Météorologique&apos;.
        /// </summary>
        internal static string Meteo {
            get {
                return ResourceManager.GetString("Meteo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;MethodeInstant de conversion de vecteur météo en XY cartesien.&apos;.
        /// </summary>
        internal static string MeteoToCartesianXYConverterInstantMethod {
            get {
                return ResourceManager.GetString("MeteoToCartesianXYConverterInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Type de méthode.&apos;.
        /// </summary>
        internal static string MethodType {
            get {
                return ResourceManager.GetString("MethodType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Min&apos;.
        /// </summary>
        internal static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur minimale&apos;.
        /// </summary>
        internal static string MinimumValue {
            get {
                return ResourceManager.GetString("MinimumValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Seuil de continuité manquante&apos;.
        /// </summary>
        internal static string MissingContinuityThreshold {
            get {
                return ResourceManager.GetString("MissingContinuityThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Remplacement de valeur manquante&apos;.
        /// </summary>
        internal static string MissingValueReplacement {
            get {
                return ResourceManager.GetString("MissingValueReplacement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;De type modèle&apos;.
        /// </summary>
        internal static string ModelDataSource {
            get {
                return ResourceManager.GetString("ModelDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Entrée scalaire calculée&apos;.
        /// </summary>
        internal static string ModelScalarInput {
            get {
                return ResourceManager.GetString("ModelScalarInput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;De type modèle spatial&apos;.
        /// </summary>
        internal static string ModelSpatialDataSource {
            get {
                return ResourceManager.GetString("ModelSpatialDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;De type modèle en table&apos;.
        /// </summary>
        internal static string ModelTableDataSource {
            get {
                return ResourceManager.GetString("ModelTableDataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode du modulus et direction au vecteur spatial pour un instant donné&apos;.
        /// </summary>
        internal static string ModulusDirectionToSpatialVectorInstantMethod {
            get {
                return ResourceManager.GetString("ModulusDirectionToSpatialVectorInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Convention du modulus et direction au vecteur.&apos;.
        /// </summary>
        internal static string ModulusDirectionToVectorConvention {
            get {
                return ResourceManager.GetString("ModulusDirectionToVectorConvention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode du modulus et direction au vecteur pour un instant donné.&apos;.
        /// </summary>
        internal static string ModulusDirectionToVectorInstantMethod {
            get {
                return ResourceManager.GetString("ModulusDirectionToVectorInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;La série temporelle est nulle.&apos;.
        /// </summary>
        internal static string NullTimeSeries {
            get {
                return ResourceManager.GetString("NullTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Obsolète&apos;.
        /// </summary>
        internal static string Obsolete {
            get {
                return ResourceManager.GetString("Obsolete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;La grille de sortie doit être valide&apos;.
        /// </summary>
        internal static string OutputGridMustBeValid {
            get {
                return ResourceManager.GetString("OutputGridMustBeValid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur de sortie&apos;.
        /// </summary>
        internal static string OutputValue {
            get {
                return ResourceManager.GetString("OutputValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Période&apos;.
        /// </summary>
        internal static string Period {
            get {
                return ResourceManager.GetString("Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Aggégation périodique&apos;.
        /// </summary>
        internal static string PeriodicAggregation {
            get {
                return ResourceManager.GetString("PeriodicAggregation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Une série temporelle en boucle doit contenir des données sur une durée égale à une période.&apos;.
        /// </summary>
        internal static string PeriodicIndexDifference {
            get {
                return ResourceManager.GetString("PeriodicIndexDifference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Reconstitution sans historique n&apos;est pas possible. Veuillez remettre à jour la date de fin de calcul.&apos;.
        /// </summary>
        internal static string ResamplingNotSupportedMissingStartData {
            get {
                return ResourceManager.GetString("ResamplingNotSupportedMissingStartData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;ScalarFaultValidator doit être utilisé sur une série DataConnectorSource.&apos;.
        /// </summary>
        internal static string ScalarFaultValidatorOnComputedSerieErrorMessage {
            get {
                return ResourceManager.GetString("ScalarFaultValidatorOnComputedSerieErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre&apos;.
        /// </summary>
        internal static string ScalarFilter {
            get {
                return ResourceManager.GetString("ScalarFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle scalaire&apos;.
        /// </summary>
        internal static string ScalarTimeSeries {
            get {
                return ResourceManager.GetString("ScalarTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode d&apos;utilisation selon la priorité.&apos;.
        /// </summary>
        internal static string ScalarTimeSeriesByPriorityMethod {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesByPriorityMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Copie de série temporelle scalaire.&apos;.
        /// </summary>
        internal static string ScalarTimeSeriesCopy {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Mapping de copie d&apos;une série temporelle scalaire.&apos;.
        /// </summary>
        internal static string ScalarTimeSeriesCopyMapping {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesCopyMapping", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Mappings de copie de série temporelle scalaire&apos;.
        /// </summary>
        internal static string ScalarTimeSeriesCopyMappings {
            get {
                return ResourceManager.GetString("ScalarTimeSeriesCopyMappings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Type de section&apos;.
        /// </summary>
        internal static string SectionType {
            get {
                return ResourceManager.GetString("SectionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Nombre minimal de signaux&apos;.
        /// </summary>
        internal static string SignalCount {
            get {
                return ResourceManager.GetString("SignalCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Durée de récurrence du signal&apos;.
        /// </summary>
        internal static string SignalDuration {
            get {
                return ResourceManager.GetString("SignalDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Aggégation glissante&apos;.
        /// </summary>
        internal static string SlidingAggregation {
            get {
                return ResourceManager.GetString("SlidingAggregation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode de calcul spatial 3D à spatial 2D.&apos;.
        /// </summary>
        internal static string Spatial3DToSpatial2DMethodName {
            get {
                return ResourceManager.GetString("Spatial3DToSpatial2DMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Level d&apos;index Z de la grille.&apos;.
        /// </summary>
        internal static string SpatialCell2DIndex {
            get {
                return ResourceManager.GetString("SpatialCell2DIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle des données spatiales&apos;.
        /// </summary>
        internal static string SpatialDataTimeSeries {
            get {
                return ResourceManager.GetString("SpatialDataTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre surfacique spatial double vers scalaire pour l&apos;instant.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantAreaFilter {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantAreaFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre de plage de cellules spatial double vers scalaire pour l&apos;instant donné.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantCellsFilter {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantCellsFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre sur cercle spatial double vers scalaire pour l&apos;instant donné.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantCircleFilter {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantCircleFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre spatial double vers scalaire pour l&apos;instant.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantFilter {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode spatial double vers scalaire d&apos;un instant.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantMethodName {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Spatial Grid to scalar instant.&apos;.
        /// </summary>
        internal static string SpatialDoubleToScalarInstantName {
            get {
                return ResourceManager.GetString("SpatialDoubleToScalarInstantName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode de calcul spatial double vers spatial pour l&apos;instant.&apos;.
        /// </summary>
        internal static string SpatialDoubleToSpatialInstantMethodName {
            get {
                return ResourceManager.GetString("SpatialDoubleToSpatialInstantMethodName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Filtre&apos;.
        /// </summary>
        internal static string SpatialFilter {
            get {
                return ResourceManager.GetString("SpatialFilter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Référence de la grille spatiale&apos;.
        /// </summary>
        internal static string SpatialGridReference {
            get {
                return ResourceManager.GetString("SpatialGridReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Des valeurs d’entrées invalides ont été détectées lors de l’interpolation spatiale&apos;.
        /// </summary>
        internal static string SpatialInterpolerInvalidInputDetected {
            get {
                return ResourceManager.GetString("SpatialInterpolerInvalidInputDetected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle des données spatiales&apos;.
        /// </summary>
        internal static string SpatialTimeSeries {
            get {
                return ResourceManager.GetString("SpatialTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode de calcul spatiale U,V vers spatial 2D.&apos;.
        /// </summary>
        internal static string SpatialUVToSpatial2DMethod {
            get {
                return ResourceManager.GetString("SpatialUVToSpatial2DMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode du spatial vecteur vers composante U pour un instant&apos;.
        /// </summary>
        internal static string SpatialVectorToUInstantMethod {
            get {
                return ResourceManager.GetString("SpatialVectorToUInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Méthode du spatial vecteur vers composante V pour un instant.&apos;.
        /// </summary>
        internal static string SpatialVectorToVInstantMethod {
            get {
                return ResourceManager.GetString("SpatialVectorToVInstantMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Date de début&apos;.
        /// </summary>
        internal static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;La date de début doit être strictement antérieure à la date de fin&apos;.
        /// </summary>
        internal static string StartTimeGreaterThanEndTime {
            get {
                return ResourceManager.GetString("StartTimeGreaterThanEndTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Statut&apos;.
        /// </summary>
        internal static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Chaîne&apos;.
        /// </summary>
        internal static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Somme&apos;.
        /// </summary>
        internal static string Sum {
            get {
                return ResourceManager.GetString("Sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle&apos;.
        /// </summary>
        internal static string ThresholdTimeSeries {
            get {
                return ResourceManager.GetString("ThresholdTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur&apos;.
        /// </summary>
        internal static string ThresholdValue {
            get {
                return ResourceManager.GetString("ThresholdValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle&apos;.
        /// </summary>
        internal static string TimeSeries {
            get {
                return ResourceManager.GetString("TimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Série temporelle.&apos;.
        /// </summary>
        internal static string TimeSeriesConfigurationValidator {
            get {
                return ResourceManager.GetString("TimeSeriesConfigurationValidator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Veuillez ajouter un mapping de copie.&apos;.
        /// </summary>
        internal static string TimeSeriesCopyAtLeastOneMappingNeededError {
            get {
                return ResourceManager.GetString("TimeSeriesCopyAtLeastOneMappingNeededError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Le mapping de copie &apos;{0}&apos; amène une copie cyclique.&apos;.
        /// </summary>
        internal static string TimeSeriesCopyCyclicalMappingError {
            get {
                return ResourceManager.GetString("TimeSeriesCopyCyclicalMappingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Destination&apos;.
        /// </summary>
        internal static string TimeSeriesCopyDestination {
            get {
                return ResourceManager.GetString("TimeSeriesCopyDestination", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Il n&apos;est pas possible de définir la même série à copier et comme copie.&apos;.
        /// </summary>
        internal static string TimeSeriesCopySameTimeSeriesAsSourceAndDestinationError {
            get {
                return ResourceManager.GetString("TimeSeriesCopySameTimeSeriesAsSourceAndDestinationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Source&apos;.
        /// </summary>
        internal static string TimeSeriesCopySource {
            get {
                return ResourceManager.GetString("TimeSeriesCopySource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Une série avec un DataConnectorSource ne peut pas utiliser la set of the DefaultValue.&apos;.
        /// </summary>
        internal static string TimeSeriesWithDataConnectorSourceAndDefaultValueErrorMessage {
            get {
                return ResourceManager.GetString("TimeSeriesWithDataConnectorSourceAndDefaultValueErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Durée&apos;.
        /// </summary>
        internal static string TimeSpan {
            get {
                return ResourceManager.GetString("TimeSpan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Valeur le fuseau horaire est incorrect.&apos;.
        /// </summary>
        internal static string TimeZoneIncorrect {
            get {
                return ResourceManager.GetString("TimeZoneIncorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Unité dans la quantité est manquante&apos;.
        /// </summary>
        internal static string UnitInQuantityMissing {
            get {
                return ResourceManager.GetString("UnitInQuantityMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Series niveaux amont&apos;.
        /// </summary>
        internal static string UpstreamLevelTimeSeries {
            get {
                return ResourceManager.GetString("UpstreamLevelTimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Utilise un seuil de continuité&apos;.
        /// </summary>
        internal static string UseContinuityThreshold {
            get {
                return ResourceManager.GetString("UseContinuityThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Seuil de validité&apos;.
        /// </summary>
        internal static string ValidityThreshold {
            get {
                return ResourceManager.GetString("ValidityThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Évolution&apos;.
        /// </summary>
        internal static string Variation {
            get {
                return ResourceManager.GetString("Variation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Moyenne pondérée&apos;.
        /// </summary>
        internal static string WeightedMean {
            get {
                return ResourceManager.GetString("WeightedMean", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Moyenne pondérée sur la période&apos;.
        /// </summary>
        internal static string WeightedMeanName {
            get {
                return ResourceManager.GetString("WeightedMeanName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Il s&apos;agit d&apos;une aggrégation de données sur un intervalle de calcul défini.&apos;.
        /// </summary>
        internal static string WeightedMeanWarning {
            get {
                return ResourceManager.GetString("WeightedMeanWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Largeur&apos;.
        /// </summary>
        internal static string Width {
            get {
                return ResourceManager.GetString("Width", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à &apos;Indice de niveau Z&apos;.
        /// </summary>
        internal static string ZIndexLevel {
            get {
                return ResourceManager.GetString("ZIndexLevel", resourceCulture);
            }
        }
    }
}
