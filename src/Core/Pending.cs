// Pending skeleton: replace each type with its real file, then delete this file.
namespace CyriBex.Core { public class SettingsWindow{ public static void Open(){} } public class SettingsPanel{} }
