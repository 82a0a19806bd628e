/*
 * Serves a web page's calls to the experiment queries. Each public async method takes plain
 * strings or JSON text and deserializes the JSON with Newtonsoft.Json where needed. It then makes
 * one ExperimentQuery call and serializes any object result back to JSON for the page. Every
 * method shares the single ExperimentQuery and DatabaseConnection set up in the constructor, and
 * each one takes databaseConnection.Lock() before doing any work. Only SaveExperimentAsync wraps
 * its query in an explicit transaction.
 */
using ArcAir.DatabaseLayer.Queries;
using ArcAir.Models;
using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static ArcAir.Models.Experiment;

namespace ArcAir.DatabaseLayer.DatabaseAccess
{
    public class ExperimentAccess
    {
        private readonly ExperimentQuery api;

        /// <summary>
        /// The page calls these methods in parallel; each call holds the connection's gate.
        /// </summary>
        private readonly DatabaseConnection databaseConnection;

        /// <summary>
        /// The query object gets the same connection that this class locks, so the gate taken in
        /// each method covers the connection that the queries use.
        /// </summary>
        public ExperimentAccess(DatabaseConnection databaseConnection)
        {
            this.api = new ExperimentQuery(databaseConnection);
            this.databaseConnection = databaseConnection;
        }

        /// <summary>
        /// Always returns the one ExperimentQuery created in the constructor. It is not created
        /// again for each call.
        /// </summary>
        private ExperimentQuery GetApi()
        {
            return api;
        }

        public async Task<string> LoadExperimentsAsync()
        {
            // With a using declaration the gate is disposed only when the method ends. That is
            // after the awaited query has finished, or when an exception leaves the method. So the
            // gate is held across the await.
            using var gate = databaseConnection.Lock();
            var experiments = await GetApi().GetExperimentList();
            return JsonConvert.SerializeObject(experiments);
        }

        public async Task<bool> SaveExperimentAsync(string experimentJson)
        {
            using var gate = databaseConnection.Lock();
            var experiment = JsonConvert.DeserializeObject<Experiment>(experimentJson);
            // The transaction is opened after the gate is taken, so no other gated call on this
            // connection can run inside it.
            using var transaction = databaseConnection.SqliteConnection.BeginTransaction();
            var result = await GetApi().SaveExperiment(experiment);
            // Commit is reached only if SaveExperiment returns without throwing. Otherwise the
            // using disposes the uncommitted transaction, and ADO.NET rolls it back. A result of
            // false is still committed.
            transaction.Commit();

            return result;
        }

        public async Task SaveExperimentDataAsync(string experimentDataJson)
        {
            using var gate = databaseConnection.Lock();
            var experimentData = JsonConvert.DeserializeObject<ExperimentData>(experimentDataJson);
            await GetApi().SaveExperimentData(experimentData);
        }

        public async Task<string> GetEventsByExperimentIdAsync(string experimentId)
        {
            using var gate = databaseConnection.Lock();
            var events = await GetApi().LoadExperimentEventAsync(experimentId);
            return JsonConvert.SerializeObject(events);
        }

        public async Task<string> LoadSensorsByAsync(string experimentId)
        {
            using var gate = databaseConnection.Lock();
            // new Guid throws FormatException when experimentId is not in a GUID format, so a bad
            // id fails here before any query runs. The parsed value is passed to
            // GetSensorsByDevice as it stands.
            var sensorList = await GetApi().GetSensorsByDevice(new Guid(experimentId));
            return JsonConvert.SerializeObject(sensorList);
        }

        public async Task<string> LoadExperimentDataAsync(string loadExperimentParameterJson)
        {
            using var gate = databaseConnection.Lock();
            // The parameter type comes from the BusinessLogic.Experiment namespace, not from
            // Models, so the page's JSON must match that type's fields.
            var loadExperimentParameter = JsonConvert.DeserializeObject<BusinessLogic.Experiment.LoadExperimentDataParameter>(loadExperimentParameterJson);
            var data = await GetApi().LoadExperimentData(loadExperimentParameter);

            return JsonConvert.SerializeObject(data);
        }

        public async Task<int> GetExperimentDataIdAsync(string experimentId, string eventDatetime, string guid)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().GetExperimentDataId(experimentId, eventDatetime, guid);
        }

        /// <summary>
        /// experimentDataId may be null and is passed to SaveEvents unchanged. The returned int
        /// comes straight from SaveEvents.
        /// </summary>
        public async Task<int> SaveEventsAsync(int? experimentDataId, string experimentId, string dateTime, string fieldName, double newValue)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().SaveEvents(experimentDataId, experimentId, dateTime, fieldName, newValue);
        }

        public async Task<int> GetNumberOfDataIntervalsAsync(string experimentId, int  maxNumberOfDataPoints, int intervalStep)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().GetNumberOfDataIntervals(experimentId, maxNumberOfDataPoints, intervalStep);
        }

        /// <summary>
        /// The page's progress callback goes to WriteToExcel. The gate stays held for the whole
        /// export, so any other call from the page waits until the export finishes.
        /// </summary>
        public async Task<string[]> ExportExperimentDataAsync(string experimentId, string softwareVersion, string userMode, IJavascriptCallback progress)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().WriteToExcel(experimentId, progress, softwareVersion, userMode);
        }

        public async Task<bool> OpenExportFolderAsync(string experimentId)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().OpenExperimentExport(experimentId);
        }

        /// <summary>
        /// The lowercase method name is what callers must use to reach this method.
        /// </summary>
        public async Task<bool> openExportedFileAsync(string fullFileName)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().OpenExportedFile(fullFileName);
        }

        public async Task SaveExperimentStatusAsync(string experimentId, bool active)
        {
            using var gate = databaseConnection.Lock();
            await GetApi().ToggleActiveExperiment(experimentId, active);
        }

        public async Task DeleteExperimentAsync(string experimentId)
        {
            using var gate = databaseConnection.Lock();
            await GetApi().DeleteExperiment(experimentId);
        }

        public async Task DeleteExperimentDataAsync(string experimentId)
        {
            using var gate = databaseConnection.Lock();
            await GetApi().DeleteExperimentData(experimentId);
        }

        public async Task SaveNoteAsync(string temperatureSensor, string recordJson)
        {
            using var gate = databaseConnection.Lock();
            // temperatureSensor is passed through as a plain string, and only the record arrives
            // as JSON.
            var record = JsonConvert.DeserializeObject<ExperimentData>(recordJson);
            await GetApi().SaveNote(temperatureSensor, record);
        }

        public async Task<bool> SensorHasAttachedExperimentAsync(string guid)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().SensorHasAttachedExperiment(guid);
        }

        public async Task<string> GetAttachedExperimentsAsync(string guid)
        {
            using var gate = databaseConnection.Lock();
            var experiments = await GetApi().GetAttachedExperiments(guid);
            return JsonConvert.SerializeObject(experiments);
        }

        public async Task SaveYAxisConfigurationAsync(string configuration)
        {
            using var gate = databaseConnection.Lock();
            // The page sends a JSON array. Each element is one YAxisConfiguration, and the whole
            // array is saved in one call.
            var yAxisConfiguration = JsonConvert.DeserializeObject<YAxisConfiguration[]>(configuration);
            await GetApi().SaveYAxisConfiguration(yAxisConfiguration);
        }

        public async Task UpdateIsVCDSUWaveFlagAsync(string jsonData)
        {
            using var gate = databaseConnection.Lock();
            // Deserializes into WeldetixSuWaveModel, so the page must send that model's fields.
            var cvdsuWaveModel = JsonConvert.DeserializeObject<Models.Experiments.WeldetixSuWaveModel>(jsonData);
            await GetApi().SaveWeldetixWave(cvdsuWaveModel);
        }

        public async Task<List<Models.ExperimentStartExtraData>> GetExperimentStartExtraDataAsync(string experimentId, string guid)
        {
            using var gate = databaseConnection.Lock();
            return await GetApi().GetExperimentStartExtraData(experimentId, guid);
        }

        public async Task SaveExperimentStartExtraDataAsync(string extraDataJson)
        {
            using var gate = databaseConnection.Lock();
            var extraData = JsonConvert.DeserializeObject<Models.ExperimentStartExtraData>(extraDataJson);
            // This calls the SaveExperiment overload that accepts ExperimentStartExtraData, chosen
            // by the argument's type. Its result is discarded, unlike in SaveExperimentAsync.
            await GetApi().SaveExperiment(extraData);
        }

        public async Task SaveAxesScaleAsync(string configuration)
        {
            using var gate = databaseConnection.Lock();
            // The array is passed to SaveOriginalAxisScale, so these scales are stored through the
            // original-scale query.
            var axesScale = JsonConvert.DeserializeObject<AxisScale[]>(configuration);
            await GetApi().SaveOriginalAxisScale(axesScale);
        }

        public async Task SaveAutoScaleAsync(string experimentId, bool autoScale)
        {
            using var gate = databaseConnection.Lock();
            // Only the autoScale flag for the given experiment id is written, with no JSON
            // involved.
            await GetApi().SaveAutoScale(experimentId, autoScale);
        }
    }
}
