// Writes the game's binary data under src/Resources: the mission scripts, encoded in the format
// BellaRo.Mission reads, and the InitialData zip, built through the game's own classes and writers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public static partial class Program
{
	// Mission script version: 8 and up carry each answer's conditions.
	const int MISSION_VERSION = 8;

	// One scene a line, one space of indent per level. "= Quest" starts a quest's bootstrap mission
	// (Mission/Quest/<Quest>), "= Quest/Mission" a mission of it (Mission/<Quest>/<Mission>).
	// T text · Q question, its answers one level deeper · A answer, its branch one level deeper ·
	// C code [x=int] [y=int] [z=float] [|Text[|Text2]] · R type [type...], its chain one level deeper.
	const string SCRIPTS = @"
= MainStory
C 8 |pilot
T Captain, an unknown ship is closing in on us. It does not answer our calls.
Q What are your orders?
 A Battle stations!
  C 1 |RD-RS-103
  C 9
  C 4
 A Raise the shields, then engage.
  C 1 |RD-RS-103
  C 9
  C 4
R 14 15 13
 C 8 |pilot
 T The pirates are done for. There is a station at the edge of this galaxy, let us head there.
 C 23 |gold low
 C 22
 C 504 z=1
 C 2 |Mission1-2@Quest1-2
= MainStory/Mission1-2
C 8 |operator
T Welcome to the station, captain. Our shop, hangar and star gate are open to you.
C 501
C 502
C 505
C 504 z=2
= AllCrewDie
C 8 |pilot
T Our whole crew is down. The ship drifts away...
C 8001
= ArenaBattle
C 921
C 4
R 14 15 13
 C 31
 C 22
= ArenaLoseCutscene
C 8 |operator
T You lost this round of the arena. Come back tomorrow.
= peaceful
C 8 |pilot
T Nothing but quiet space here.
= PirateAttack
C 8 |pirate
T Hand over your cargo!
C 12 |pirate
C 4
R 14 15 13
 C 23 |gold low
 C 22
= DistressSignal
C 8 |civilian
T Mayday! Pirates are boarding us!
C 13 x=1 y=1 |pirate
C 4
R 14 15 13
 C 23 |gold med
 C 22
= MysteriousShip
C 8 |pilot
T A ship without a flag hails us. Its captain wants a duel.
C 922
C 4
R 14 15 13
 C 23 |gold low
 C 22
= SideQuest1
C 1052 |SideQuest1
C 8 |civilian
T Thank you for stopping by, captain. Take this for your trouble.
C 23 |fuel low
C 22
C 1053 |SideQuest1
= AncientRuins1
C 8 |pilot
T These ruins are older than any chart of this sector.
C 901
";

	public static void Main(string[] args)
	{
		string resources = Path.GetFullPath(args.Length > 0 ? args[0] : "src/Resources");
		WriteScripts(Path.Combine(resources, "Mission"));
		WriteInitialData(resources);
	}

	// In GameData.cs, which joins the build once the game's classes compile (DataBuilder.csproj).
	static partial void WriteInitialData(string resources);

	class Line { public int Depth; public char Kind; public string Rest; public List<Line> Children = new List<Line>(); }

	static void WriteScripts(string folder)
	{
		foreach (string block in SCRIPTS.Split("\n= ", StringSplitOptions.RemoveEmptyEntries))
		{
			string[] lines = block.Split('\n');
			string[] name = lines[0].Trim().Split('/');
			List<Line> top = Tree(lines.Skip(1).Where(l => l.Trim().Length > 0).Select(l => new Line { Depth = l.Length - l.TrimStart(' ').Length, Kind = l.TrimStart(' ')[0], Rest = l.TrimStart(' ').Substring(1).Trim() }).ToList());
			string path = name.Length == 1 ? Path.Combine(folder, "Quest", name[0] + ".bytes") : Path.Combine(folder, name[0], name[1] + ".bytes");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (BinaryWriter w = new BinaryWriter(File.Open(path, FileMode.Create), Encoding.UTF8))
			{
				w.Write(MISSION_VERSION);
				w.Write(name[0]);
				w.Write(name.Length == 1 ? BellaRo.Settings.BOOTSTRAP_MISSION_NAME : name[1]);
				Scenes(w, top.Where(l => l.Kind != 'R').ToList());
				List<(byte type, Line chain)> reactions = top.Where(l => l.Kind == 'R').SelectMany(l => l.Rest.Split(' ').Select(t => (byte.Parse(t), l))).ToList();
				w.Write(reactions.Count);
				foreach ((byte type, Line chain) in reactions)
				{
					w.Write(type);
					Scenes(w, chain.Children);
				}
			}
		}
	}

	// Nests each line under the nearest line above it with less indent.
	static List<Line> Tree(List<Line> lines)
	{
		List<Line> top = new List<Line>();
		Stack<Line> open = new Stack<Line>();
		foreach (Line line in lines)
		{
			while (open.Count > 0 && open.Peek().Depth >= line.Depth) open.Pop();
			(open.Count > 0 ? open.Peek().Children : top).Add(line);
			open.Push(line);
		}
		return top;
	}

	static void Scenes(BinaryWriter w, List<Line> scenes)
	{
		w.Write(scenes.Count);
		foreach (Line scene in scenes)
		{
			if (scene.Kind == 'T')
			{
				w.Write(BellaRo.GameConstant.SceneType.TextScene);
				w.Write(scene.Rest);
			}
			else if (scene.Kind == 'Q')
			{
				w.Write(BellaRo.GameConstant.SceneType.QuestionScene);
				w.Write(scene.Rest);
				w.Write(scene.Children.Count);
				foreach (Line answer in scene.Children)
				{
					w.Write(answer.Rest);
					Scenes(w, answer.Children);
					w.Write(0);
				}
			}
			else
			{
				w.Write(BellaRo.GameConstant.SceneType.CommandScene);
				string[] texts = scene.Rest.Split('|');
				string[] words = texts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Func<string, string> arg = key => words.Skip(1).Where(word => word.StartsWith(key + "=")).Select(word => word.Substring(2)).FirstOrDefault();
				w.Write(int.Parse(words[0]));
				w.Write((byte)((arg("x") != null ? 1 : 0) | (arg("y") != null ? 2 : 0) | (arg("z") != null ? 4 : 0) | (texts.Length > 1 ? 8 : 0) | (texts.Length > 2 ? 16 : 0)));
				if (arg("x") != null) w.Write(int.Parse(arg("x")));
				if (arg("y") != null) w.Write(int.Parse(arg("y")));
				if (arg("z") != null) w.Write(float.Parse(arg("z"), System.Globalization.CultureInfo.InvariantCulture));
				foreach (string text in texts.Skip(1)) w.Write(text);
			}
		}
	}
}
