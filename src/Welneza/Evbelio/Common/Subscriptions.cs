/*
 * Catalogs subscription codes grouped by section. Each nested class pairs a Section key with the
 * product code strings that belong to it. Every class here has only a private constructor, so none
 * can be instantiated and they serve purely as groups of constants.
 */
namespace Welneza.Evbelio.Common
{
    public class Subscriptions
    {
        private Subscriptions()
        {
        }

        #region Section Connection
        /// <summary>
        /// Connection holds one external-SIM code and four 3G codes that differ only in their
        /// numeric segment.
        /// </summary>
        public class Connection
        {
            public const string Section = "connection";

            // *** SIM 'EXTERN'
            public const string ConExtern = "CON-EXT-1JR";

            // *** SIM '3G'
            public const string Con3G0Eu = "CON-3G-0-1JR";
            public const string Con3G500Eu = "CON-3G-500-1JR";
            public const string Con3G2000Eu = "CON-3G-2000-1JR";
            public const string Con3G5000Eu = "CON-3G-5000-1JR";

            private Connection()
            {
            }
        }
        #endregion

        #region Section Monitoring
        /// <summary>
        /// Monitoring, like Service and Notification, offers a basic, a standard and a comfort
        /// tier.
        /// </summary>
        public class Monitoring
        {
            public const string Section = "monitoring";

            public const string BasicCode = "MON-BAS-1MND";
            public const string StandardCode = "MON-STD-1MND";
            public const string ComfortCode = "MON-COM-1MND";

            private Monitoring()
            {
            }
        }
        #endregion

        #region Section Monitoring OEE
        /// <summary>
        /// OEE monitoring has its own section key, separate from monitoring, with a single code.
        /// </summary>
        public class MonitoringOee
        {
            public const string Section = "monitoring_oee";

            public const string BasicCode = "MON-OEE";

            private MonitoringOee()
            {
            }
        }
        #endregion

        #region Section Service
        /// <summary>
        /// Service codes spell the tier out in full, unlike the abbreviated Monitoring and
        /// Notification codes.
        /// </summary>
        public class Service
        {
            public const string Section = "service";

            public const string BasicCode = "SER-BASIC";
            public const string StandardCode = "SER-STANDARD";
            public const string ComfortCode = "SER-COMFORT";

            private Service()
            {
            }
        }
        #endregion

        #region Section Update
        /// <summary>
        /// Update defines only its section key and no product codes.
        /// </summary>
        public class Update
        {
            public const string Section = "update";

            private Update()
            {
            }
        }
        #endregion

        #region Section Notification
        /// <summary>
        /// Notification codes follow the same tier and suffix pattern as the Monitoring codes.
        /// </summary>
        public class Notification
        {
            public const string Section = "notification";

            public const string BasicCode = "NOT-BAS-1MND";
            public const string StandardCode = "NOT-STD-1MND";
            public const string ComfortCode = "NOT-COM-1MND";

            private Notification()
            {
            }
        }
        #endregion

        #region Section Cattlefeed
        /// <summary>
        /// Cattlefeed, like Maintenance, carries a single basic code.
        /// </summary>
        public class Cattlefeed
        {
            public const string Section = "cattlefeed";

            public const string BasicCode = "CTF-BAS";

            private Cattlefeed()
            {
            }
        }
        #endregion

        #region Section Maintenance
        public class Maintenance
        {
            public const string Section = "maintenance";

            public const string BasicCode = "MNT-BAS";

            private Maintenance()
            {
            }
        }
        #endregion

        #region Section TrackAndTrace
        /// <summary>
        /// Track and trace offers only the GPS location code.
        /// </summary>
        public class TrackAndTrace
        {
            public const string Section = "trackandtrace";

            public const string GpsCode = "TT-LOC-GPS";

            private TrackAndTrace()
            {
            }
        }
        #endregion

        #region Section Academy
        /// <summary>
        /// Academy has basic and standard tiers but no comfort tier, unlike Monitoring, Service and
        /// Notification.
        /// </summary>
        public class Academy
        {
            public const string Section = "academy";

            public const string BasicCode = "ACD-BAS";
            public const string StandardCode = "ACD-STD";

            private Academy()
            {
            }
        }
        #endregion
    }
}
