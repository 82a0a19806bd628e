/*
 * Exposes sensor deletion to JavaScript through CefSharp by handing the measuring point, the
 * resolve and reject callbacks, and a delegate that calls SensorQuery.DeleteSensor to
 * CefSharpHelperMethods.Promisify.
 */
using ArcAir.Common;
using ArcAir.DatabaseLayer.Queries;
using CefSharp;
using System;

namespace ArcAir.DatabaseLayer.DatabaseAccess
{
    public class SensorAccess
    {
        private SensorQuery SensorQuery { get;  }

        public SensorAccess(DatabaseConnection databaseConnection)
        {
            SensorQuery = new SensorQuery(databaseConnection);
        }

        public async void DeleteSensor(string measuringPoint, IJavascriptCallback resolve, IJavascriptCallback reject)
        {
            await CefSharpHelperMethods.Promisify(resolve, reject, () => SensorQuery.DeleteSensor(measuringPoint));
        }
    }
}
