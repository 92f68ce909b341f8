using Xunit;

// WinForms (mono) はスレッドをまたいで同時に使えないので、テストは順に走らせる
[assembly: CollectionBehavior(DisableTestParallelization = true)]
