using Xunit;

// The add-in keeps its state in static classes (ApplicationState, Globals, ManagedSheetManager), as it does inside Excel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
