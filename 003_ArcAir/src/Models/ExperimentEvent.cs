/*
 * Pairs an event name with a DateTime through plain get/set properties over private fields; a new
 * instance has a null name and DateTime.MinValue until they are set.
 */
using System;

namespace ArcAir.Models
{
    /// <summary>
    /// Model for storing events per tab.
    /// </summary>
    public class ExperimentEvent
    {
        #region Fields

        private string _EventName;

        private DateTime _EventDatetime;

        #endregion

        #region Properties

        public string EventName
        {
            get { return _EventName; }
            set { _EventName = value; }
        }

        public DateTime EventDatetime
        {
            get { return _EventDatetime; }
            set { _EventDatetime = value; }
        }
        #endregion
    }
}
