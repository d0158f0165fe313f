using Xunit;

// D, DM, Abl und FT260 sind statische Klassen: die Tests laufen nacheinander
[assembly: CollectionBehavior(DisableTestParallelization = true)]
