/*
 * Turns a JSON sprite-sheet description into per-pose frame data for drawing quads: UV corners, a
 * scale against the untrimmed size, a centring offset, and per-frame durations from tuned curves.
 * The JSON text is parsed once on first use. The pose-to-frames table is then built lazily from
 * the "frames" object, with each key split into a pose name and a 1-based frame number. Public
 * lookups go through that table and log an error when a pose is absent. Frame timing combines a
 * pose's frame count with a serialized per-pose duration and easing curve, indexed by the pose's
 * enum value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System;
using MiniJSON;

/**
 * Process sprite sheet to variable useable in PlayerAnimation
 */
[Obsolete]
public class FrameAnimationSettings : ScriptableObject
{
	private const string outerString = "frames";
	private const string rotatedString = "rotated";
	private const string trimmedString = "trimmed";
	private const string frameString = "frame";
	private const string spriteSourceSizeString = "spriteSourceSize";
	private const string sourceSizeString = "sourceSize";
	private const string rectXString = "x";
	private const string rectYString = "y";
	private const string rectWidthString = "w";
	private const string rectHeightString = "h";
	private const string metaString = "meta";
	private const string sheetSizeString = "size";

	public Vector2 Offset { get { return offset; } }
	public DieDirection DieDirection { get { return dieDirection; } }
	public float DieFootCompensation { get { return dieFootCompensation; } }
	public float CharacterScale { get { return  characterScale;} }

	[SerializeField]
	private TextAsset spriteSheetData;

	[SerializeField]
	private Material[] spriteSheetMaterials;

	[SerializeField]
	private Vector2 offset;

	[SerializeField]
	private DieDirection dieDirection;

	[SerializeField]
	private float dieFootCompensation;

	[SerializeField]
	private float characterScale = 1f;

	[SerializeField]
	[FloatCurvesOfEnum("Pose", "Pose Settings")]
	private List<FloatCurve> poseSettings;

	/// <summary>
	/// Parsed once and kept. The spriteSheetData text must hold a JSON object at its root, or the
	/// cast fails.
	/// </summary>
	private Dictionary<string, object> ParsedData {
		get
		{
			if (parsedData == null)
				parsedData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(spriteSheetData.text);

			return parsedData;
		}
	}

	public Vector2 SheetSize { 
		get 
		{
			// Zero doubles as "not yet read", so the meta.size width and height are fetched on
			// first access and reused after that.
			if (sheetSize == Vector2.zero)
			{
				var size = DrillDown(DrillDown(ParsedData, metaString), sheetSizeString);
				sheetSize = new Vector2(DrillInt(size, rectWidthString), DrillInt(size, rectHeightString));
			}
			return sheetSize; 
		}
	}

	private Dictionary<string, object> parsedData;

	private Vector2 sheetSize;

	private Dictionary<Pose, FrameInformation[]> PoseToFrames {
		get {
			if (poseToFrames == null) {
				poseToFrames = new Dictionary<Pose, FrameInformation[]>();
				// Process key
				var framesData = DrillDown (ParsedData, outerString);
				var frameCountDictionaryWithPoseName = new Dictionary<string, int> ();
				var keyGroups = new List<GroupCollection> ();
				var outerStringList = new List<string> ();
				// The first pass counts frames per pose name so that each pose's array can be
				// sized. Keys and their regex groups are kept in parallel lists so the second pass
				// can pair them by index.
				foreach (var outerKey in framesData.Keys) {
					var pair = ExtractFrameName (outerKey);
					keyGroups.Add (pair);
					outerStringList.Add (outerKey);
					var poseName = pair [1].ToString ();
					if (frameCountDictionaryWithPoseName.ContainsKey (poseName))
						frameCountDictionaryWithPoseName [poseName]++;
					else
						frameCountDictionaryWithPoseName.Add (poseName, 1);
				}

				foreach (var pair in frameCountDictionaryWithPoseName) {
					// Array length equals the number of keys for that pose, so frame numbers must
					// run from 1 to N with no gaps; Walk1, Walk2 and Walk4 give an array of 3, and
					// Walk4 falls outside it.
					poseToFrames.Add (ParsePose (pair.Key), new FrameInformation[pair.Value]);
				}

				// Match data and add to dictionary
				for (int i = 0; i < keyGroups.Count; i++) {
					var data = DrillDown (framesData, outerStringList [i]);
					var frame = DrillDown (data, frameString);
					var spriteSourceSize = DrillDown (data, spriteSourceSizeString);
					var sourceSize = DrillDown (data, sourceSizeString);
					var frameRect = new Rect (DrillInt (frame, rectXString), DrillInt (frame, rectYString), DrillInt (frame, rectWidthString), DrillInt (frame, rectHeightString));
					var spriteSourceRect = new Rect (DrillInt (spriteSourceSize, rectXString), DrillInt (spriteSourceSize, rectYString), DrillInt (spriteSourceSize, rectWidthString), DrillInt (spriteSourceSize, rectHeightString));
					// Only the untrimmed width and height are kept; the origin is always zero.
					var sourceRect = new Rect (0, 0, DrillInt (sourceSize, rectWidthString), DrillInt (sourceSize, rectHeightString));
					var pose = ParsePose (keyGroups [i] [1].ToString ());
					// File numbers are 1-based; subtracting 1 makes "Walk12.png" fill index 11.
					var frameNumber = int.Parse (keyGroups [i] [2].ToString ()) - 1;
					// An out-of-range index is logged with the offending key, and that slot stays
					// null.
					try {
						poseToFrames [pose] [frameNumber] = new FrameInformation (							
						                           DrillBool (data, rotatedString),
						                           DrillBool (data, trimmedString),
						                           frameRect,
						                           spriteSourceRect,
						                           sourceRect,
						                           SheetSize
					                           );
					} catch (IndexOutOfRangeException) {
						Debug.LogError ("Frame number of filename probably not correct! : " + outerStringList [i]);
					}
				}
			}
			return poseToFrames;
		}
	}

	private Dictionary<Pose, FrameInformation[]> poseToFrames;

	/// <summary>
	/// On a missing key the catch logs the key name and then indexes again, so the
	/// KeyNotFoundException still propagates after the log.
	/// </summary>
	private Dictionary<string, object> DrillDown(Dictionary<string, object> data, string key) {
		try {
			return (Dictionary<string, object>)data[key];
		} catch (KeyNotFoundException) {
			Debug.LogError("Key not found! : " + key);
			return (Dictionary<string, object>)data[key];
		}
	}

	private int DrillInt(Dictionary<string, object> data, string key) {
		try {
			// Integer JSON numbers come back boxed as long, so the value is unboxed to long before
			// it is narrowed to int.
			return (int)(long)data[key];
		} catch (KeyNotFoundException) {
			Debug.LogError("Key not found! : " + key);
			return (int)(long)data[key];
		}
	}

	private bool DrillBool(Dictionary<string, object> data, string key) {
		try {
			return (bool)data[key];
		} catch (KeyNotFoundException) {
			Debug.LogError("Key not found! : " + key);
			return (bool)data[key];
		}
	}

	private GroupCollection ExtractFrameName(string s) {
		// Group 1 is the shortest prefix before a digit run that is directly followed by a dot,
		// and group 2 is that digit run; "Attack2_03.png" gives "Attack2_" and "03".
		var match = Regex.Match(s, "(^.*?)(\\d+)(?:\\.)");
		if (match.Groups.Count != 3) {
			Debug.LogError("Probably bad sprite sheet file name : " + s);
		}
		return match.Groups;
	}

	private Pose ParsePose(string s) {
		try {
			// Matching ignores case, so "walk" and "Walk" parse to the same Pose.
			return (Pose)Enum.Parse(typeof(Pose), s, true);
		} catch (ArgumentException) {
			Debug.LogError("This name is not a valid pose : " + s);
			return (Pose)Enum.Parse(typeof(Pose), s, true);
		}
	}

	private FrameInformation FrameInformationOf(Pose pose, int frame) {
		return PoseToFrames [pose] [frame];
	}

	private bool IsPoseExist(Pose pose) {
		return PoseToFrames.ContainsKey (pose);
	}

	public int FrameCountOf(Pose pose) {
		if (IsPoseExist (pose)) {
			return PoseToFrames[pose].Length;
		}
		Debug.LogError ("This pose does not exist : " + pose.ToString());
		return 0;
	}

	public Material MaterialOfColorPalette(int paletteIndex) {
		if (paletteIndex < spriteSheetMaterials.Length) {
			return spriteSheetMaterials[paletteIndex];
		}
		Debug.LogError ("Color palette index " + paletteIndex + " does not exist! (Valid up to index "+ (spriteSheetMaterials.Length - 1) +" )");
		return null;
	}

	public Vector2[] UvOf(Pose pose, int frame) {
		if (IsPoseExist (pose)) {
			return PoseToFrames[pose][frame].UV;
		}
		Debug.LogError ("This pose does not exist : " + pose.ToString());
		return null;
	}

	public Vector2 LocalScaleOf(Pose pose, int frame) {
		if (IsPoseExist (pose)) {
			return PoseToFrames [pose] [frame].LocalScale;
		}
		Debug.LogError ("This pose does not exist : " + pose.ToString());
		return Vector2.zero;
	}

	public Vector2 CompensationTranslateOf(Pose pose, int frame) {
		if (IsPoseExist (pose)) {
			return PoseToFrames [pose] [frame].CompensationTranslate;
		}
		Debug.LogError ("This pose does not exist : " + pose.ToString());
		return Vector2.zero;
	}

	// Return how long in time this frame will last
	public float FrameTimeOf(Pose pose, int frame)
	{
		var frameCount = FrameCountOf(pose) - 1;
		// Difference between the cumulative times at this frame and the next; Abs keeps it
		// positive where the curve falls. With 4 frames, a FloatValue of 0.1 and the default
		// linear curve, frame 1 sits at 0.25 × 0.4 = 0.1 s and frame 2 at 0.2 s, giving 0.1 s.
		return Math.Abs(TimeProgressAtFrame(pose, frame) - TimeProgressAtFrame(pose, frame + 1));
	}

	private float TimeProgressAtFrame(Pose pose, int frame) {
		// poseSettings is indexed by the enum's integer value, so it needs an entry for each Pose
		// up to this one, in enum order.
		var poseIndex = (int)pose;
		var totalFrameCount = FrameCountOf(pose);
		var progress = poseSettings[poseIndex].Curve.Evaluate((float)frame / (float)totalFrameCount);
		// FloatValue acts as the duration of one frame, so the count times FloatValue is the
		// pose's full length, and the curve's output scales it.
		var totalPoseTime = totalFrameCount * poseSettings[poseIndex].FloatValue;
		return totalPoseTime * progress;
	}

	/// <summary>
	/// Holds one frame's rectangles in sheet pixels, and derives and caches its UV corners, scale
	/// and offset on first request.
	/// </summary>
	private class FrameInformation
	{
		private Rect frame;
		private Rect spriteSourceSize;
		private Rect sourceSize;
		private Vector2[] uv;
		private Vector2 localScale;
		private Vector2 compensationTranslate;
		private Vector2 sheetSize;

		public FrameInformation(bool rotated, bool trimmed, Rect frame, Rect spriteSourceSize, Rect sourceSize, Vector2 sheetSize)
		{
			this.frame = frame;
			this.spriteSourceSize = spriteSourceSize;
			this.sourceSize = sourceSize;
			this.sheetSize = sheetSize;
		}

		// UV ordering viewing from mesh face forward
		// 2 3
		// 0 1
		public Vector2[] UV {
			get {
				if (uv == null) {
					// V is 1 minus y over the sheet height, so corners built from frame.y get the
					// larger V. A 512×512 sheet with frame (64,0,64,128) gives index 0
					// (0.125,0.75), 1 (0.25,0.75), 2 (0.125,1) and 3 (0.25,1).
					var lowerLeft = new Vector2(RoundToGridFloat(frame.x / sheetSize.x), RoundToGridFloat(1 - (frame.y) / sheetSize.y));
					var lowerRight = new Vector2(RoundToGridFloat((frame.x + frame.width) / sheetSize.x), RoundToGridFloat(1 - frame.y / sheetSize.y));
					var upperLeft = new Vector2(RoundToGridFloat(frame.x / sheetSize.x), RoundToGridFloat(1 - (frame.y + frame.height) / sheetSize.y));
					var upperRight = new Vector2(RoundToGridFloat((frame.x + frame.width) / sheetSize.x), RoundToGridFloat(1 - (frame.y + frame.height) / sheetSize.y));

					uv = new Vector2[] {
										upperLeft,
										upperRight,
										lowerLeft,
										lowerRight
					};
				}
				return uv; 
			}
		}

		public Rect SourceSize { get { return sourceSize; } }
		public Vector2 LocalScale { 
			get {
				if (localScale == Vector2.zero) { 
					// Trimmed frame size over sourceSize size; for an untrimmed frame the
					// two match and the scale is 1.
					localScale = new Vector2(frame.width / (sourceSize.width), (frame.height) / (sourceSize.height));
				}
				return localScale;
			}
		}

		public Vector2 CompensationTranslate {
			get {
				if (compensationTranslate == Vector2.zero) {
					// Shift of the trimmed frame's centre from the sourceSize centre, x
					// mirrored, both divided by sourceSize width. A result of zero is
					// recomputed on each call, as with LocalScale.
					compensationTranslate = new Vector2(
						-(sourceSize.width / 2 - (spriteSourceSize.x + frame.width / 2)),
						sourceSize.height / 2 - (spriteSourceSize.y + frame.height /2)
					) / sourceSize.width;
				}
				return compensationTranslate; 
			}
		}

		private float RoundToGridFloat(float f) {
			// Snaps to the nearest multiple of one over the sheet width. With a width of 512,
			// 0.1234 becomes 63.18, rounds to 63 and returns 0.12305.
			var absoluteF = f * sheetSize.x;
			return Mathf.Round(absoluteF) / sheetSize.x;
		}
	}

	[Serializable]
	public class FloatCurve
	{
		public float FloatValue {
			get{return floatValue;}
		}

		public AnimationCurve Curve {
			get{return curve;}
		}

		[SerializeField]
		private float floatValue;
		[SerializeField]
		private AnimationCurve curve;

		public FloatCurve()
		{
			// The default curve is linear from (0,0) to (1,1), so progress equals the normalized
			// frame position until it is tuned.
			curve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));
		}
	}
}
