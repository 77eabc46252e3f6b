// Stand-in for vendor namespaces that the game's files only import: SimpleJSON, AOT, P31, P31RestKit, p31.restkit.
namespace SimpleJSON { internal static class Marker { } }
namespace AOT { internal static class Marker { } }
namespace P31 { internal static class Marker { } }
namespace P31RestKit { internal static class Marker { } }
namespace p31.restkit { internal static class Marker { } }
