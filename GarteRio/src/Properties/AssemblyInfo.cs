using System.Runtime.CompilerServices;

// The tests reach the game's internal classes (enemies, effects) as the game joins them.
[assembly: InternalsVisibleTo("GarteRio.Tests")]
