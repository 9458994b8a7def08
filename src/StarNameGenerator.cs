/*
 * Builds pseudo-random star names from the decimal digits of an integer seed, so a given seed
 * always yields the same name. A lazily created shared instance holds one StringBuilder that each
 * call clears and refills: an optional Greek-letter prefix with an optional number, a
 * constellation stem, one or two consonant-vowel syllables, an ending and an optional two-letter
 * code.
 */
using UnityEngine;
using System.Text;
using System;
using System.Linq;

class StarNameGenerator
{
	// ---------------------------------------------------------------------
	// Constructor, singleton pattern
	// ---------------------------------------------------------------------
	
	private static StarNameGenerator instance;
	
	public static StarNameGenerator Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new StarNameGenerator();
			}
			return instance;
		}
	}
	
	// ---------------------------------------------------------------------
	// Utils
	// ---------------------------------------------------------------------
	
	private StringBuilder sb = new StringBuilder();
	/// <summary>
	/// Used only by the parameterless Generate to pick a seed.
	/// </summary>
	private System.Random r = new System.Random();
	private string consonants = "bcdfghjklmnpqrstvxyz";
	private string vowels = "aeiou";
	private static string[] greekAlphabets = new string[]
	{
		"Alpha", "Beta", "Gamma", "Delta", "Epsilon",
		"Zeta", "Eta", "Theta", "Iota", "Kappa",
		"Lambda", "Mu", "Nu", "Xi", "Omicron",
		"Pi", "Rho", "Sigma", "Tau", "Upsilon",
		"Phi", "Chi", "Psi", "Omega"
	};

	private static string[] endings = new string[]
	{
		"dra", "drae", "dron", "tron", "go", "sa", "ga", "sae", "gae",
		"nus", "rius", "chus", "tes", "ces", "rus", "lis", "pis", "da",
		"pens", "seus", "peia", "bra", "lix", "nix", "ni", "nae",
		"cer", "la", "pius", "na", "ros", "tor", "nes", "nax", "ma", "vo",
		"tans", "cana", "xis", "pium", "gium", "do", "lum", "leus", "vus", "crux"
	};

	private static string[] constallation = new string[]
	{
		"Hy", "Vir", "Ur", "Cet", "Her", "Eri", "Pega", "Draco", "Centa", "Aqu",
		"Ophi", "Leo", "Bou", "Pis", "Sagi", "Cyg", "Tau", "Came", "Andro", "Puppi",
		"Auri", "Aquil", "Serpen", "Per", "Cas", "Ori", "Ceph", "Lyn", "Lib", "Gem",
		"Can", "Vel", "Sco", "Car", "Mono", "Sculp", "Pho", "Can", "Arie", "Capri",
		"Forn", "Coma", "Cani", "Pavo", "Gru", "Lupus", "Set", "Tuca", "Indu", "Octan",
		"Lepus", "Lyra", "Crate", "Colum", "Vul", "Ursa", "Tele", "Hor", "Pic", "Pis",
		"Hydru", "Ant", "Ara", "Leo", "Pyx", "Mic", "Apu", "Lac", "Del", "Cor",
		"Can", "Dor", "Coro", "Nor", "Men", "Vol", "Mus", "Tri", "Cha", "Coro",
		"Cael", "Reti", "Tri", "Scu", "Cir", "Sagi", "Equu", "Cru"
	};
	
	/// <summary>
	/// Divisors for NthDigit; n must be 0 to 7.
	/// </summary>
	static int[] powersof10 = {1, 10, 100, 1000, 10000, 100000, 1000000, 10000000};
	
	// ---------------------------------------------------------------------
	// Name generation
	// ---------------------------------------------------------------------
	
	/// <summary>
	/// Generate a random star name
	/// </summary>
	public string Generate()
	{
		// Note that int.MaxValue == 2147483647
		return Generate((int)(r.NextDouble() * int.MaxValue));
	}
	
	/// <summary>
	/// Digit n counted from the right: NthDigit(12345, 2) is 123 % 10 = 3.
	/// </summary>
	private int NthDigit(int x, int n)
	{
		return (x / powersof10[n]) % 10;
	}
	
	/// <summary>
	/// Generate a name from a seed
	/// </summary>
	/// <param name="seed">A positive integer to deterministically produce the same name on every call with the same seed</param>
	public string Generate(int seed)
	{
		string print = seed.ToString();
		
		Console.WriteLine(print);
		
		// Worked example, seed 12345678: digit 0 is 8 so a prefix is used, 12345678 % 24 = 6 gives
		// Eta and digit 1 being 7 adds a plain space; % 88 = 70 gives Can; digits 6, 5, 4 form
		// 654, giving su; digit 5 is 3, so no second syllable or code; % 46 = 14 gives rus.
		// Result: Eta Cansurus.
		sb.Length = 0;

		if (NthDigit(seed, 0) > 6)	// 30% chance
		{
			sb.Append(greekAlphabets[seed % greekAlphabets.Length]);
			if (NthDigit(seed, 1) > 7)	//	20% chance
			{
				sb.Append("-");
				// The number suffix is 1 to 3, taken from seed % 3.
				sb.Append((seed % 3) + 1);
				sb.Append(" ");
			}
			else
			{
				sb.Append(" ");
			}
		}
		
		sb.Append(constallation[seed % constallation.Length]);
		
		sb.Append(GenerateTwoCharacterSyllable(NthDigit(seed, 2) * 100 +
		                                       NthDigit(seed, 3) * 10 +
		                                       NthDigit(seed, 4)));
		
		if (NthDigit(seed, 5) > 6)	// 30% chance
		{
			// The second syllable seed uses digit 5 as hundreds, which is 7 to 9 inside this
			// branch.
			sb.Append(GenerateTwoCharacterSyllable(NthDigit(seed, 5) * 100 +
			                                       NthDigit(seed, 6) * 10 +
			                                       NthDigit(seed, 7)));
		}

		sb.Append(endings[seed % endings.Length]);

		if (NthDigit(seed, 5) > 5 && NthDigit(seed, 6) > 6)	// 12% chance
		{
			sb.Append(" ");
			// Two uppercase consonants picked from digits 7 and 3 with different multipliers.
			sb.Append(char.ToUpper(consonants[(NthDigit(seed,7) * 99 + NthDigit(seed, 3) * 2) % consonants.Length]));
			sb.Append(char.ToUpper(consonants[(NthDigit(seed,7) * 77 + NthDigit(seed, 3) * 2) % consonants.Length]));
		}
		
		return sb.ToString();
	}

	private string GenerateTwoCharacterSyllable(int seed)
	{
		// Consonant and vowel share one seed taken modulo 20 and 5: 654 gives index 14, s, and
		// index 4, u.
		return new string(new char[] { consonants[seed % consonants.Length], vowels[seed % vowels.Length] });
	}
}
