/*
 * Enumerates the value kinds a registry item can be declared with.
 */
using System;
using System.Xml.Serialization;

namespace DevExpress.Package.Installer {
    public enum RegistryItemKind { Binary, Bool, Currency, Date, DateTime, ExpandString, Float, Integer, String, Time }
}
