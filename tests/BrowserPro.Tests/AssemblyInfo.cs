// The program's managers are static and share one data folder, and WinForms tests pump one
// message loop at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
