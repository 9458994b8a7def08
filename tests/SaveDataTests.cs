/*
 * Round-trips integer variables through a temporary file and checks the loaded values.
 */
using System.IO;
using BellaRo;
using Xunit;

public class SaveDataTests
{
	[Fact]
	public void StoryVariablesSurviveSaveAndLoad()
	{
		var path = Path.GetTempFileName();
		var table = new VariableLookupTable();
		table.SetInt("MetTrader", 3);
		table.SetInt("Sector", 2);
		table.Save(path);

		var loaded = new VariableLookupTable();
		// This pre-seeded entry lets the final assertion require Load to discard existing
		// variables rather than merge into them.
		loaded.SetInt("Stale", 1);
		loaded.Load(path);
		Assert.Equal(3, loaded.GetInt("MetTrader", 0));
		Assert.Equal(2, loaded.GetInt("Sector", 0));
		Assert.False(loaded.Exists("Stale"));
	}
}
