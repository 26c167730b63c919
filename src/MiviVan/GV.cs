/*
 * Static state shared between the panels: PutLinks stores the returned content, the parsed DocBag
 * and the document list here, and Clear drops the document data while keeping DataContent and
 * UserSettings.
 */
using System;
using MiviVan.ObjectModel;
using MiviVan.Processors;

namespace MiviVan {
    public static class GV {
        public static String DataContent { get; internal set; }
        public static DocList DocList { get; internal set; }
        public static DocBag DocBag { get; internal set; }
        public static DocBag DocVerBag { get; internal set; }
        public static LinkVerBag LinkVerBag { get; set; }
        public static UserSettings UserSettings { get; set; } = new UserSettings();
        internal static void Clear() {
            DocBag = null;
            DocList = null;
            DocVerBag = null;
            LinkVerBag = null;
        }
    }
} // namespace MiviVan
