// Stand-in for the XNA content pipeline: writes placeholder content for every asset the game
// loads (blank textures, fonts baked from the Debian DejaVu font, plain models, pass-through
// effects, the particle settings, the motion model and silent XACT files).
// Usage: ContentGen <Content folder>
using System.IO;
using System.Linq;

/// <summary>
/// Writes placeholder content under the folder given as the first argument, one file per name in
/// its tables, where the XNA content pipeline would build each asset from its own source. The
/// effects and models here are not built from their own sources. Each effect group gets one MGFX
/// blob built once from the shared parameter and technique lists. Every floor and model is the same
/// square, differing only in its part's Tag and its effect.
/// </summary>
class Program
{
	const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

	static readonly string[] Textures =
	{
		"Common/AvatarClimbingPackage", "Common/AvatarRunningPackage", "Common/BraroVoLogo", "Common/HowToPlayBoost",
		"Common/HowToPlayButtonA", "Common/HowToPlayButtonRT", "Common/HowToPlayStickLeft", "Common/HowToPlayStickUp",
		"Common/MenuKeyLeft", "Common/NewIcon", "Common/chatAble", "Common/chatMute", "Common/chatTalking",
		"Common/con_top_persp1", "Common/local", "Common/mb_frame_lb",
		"Common/mb_frame_left", "Common/mb_frame_lt", "Common/mb_frame_top", "Common/mb_window", "Common/menuCursorBg",
		"Common/menuCursorBg2", "Common/ready", "Common/waiticon", "Common/xboxControllerBack",
		"Common/xboxControllerButtonA", "Common/xboxControllerButtonB", "Common/xboxControllerButtonX",
		"Common/xboxControllerButtonY", "Common/xboxControllerDPad_ud", "Common/xboxControllerLeftShoulder",
		"Common/xboxControllerLeftThumbstick_ud", "Common/xboxControllerLeftTrigger", "Common/xboxControllerRightShoulder",
		"Common/xboxControllerRightThumbstick", "Common/xboxControllerRightThumbstick_lr",
		"Common/xboxControllerRightTrigger", "Common/xboxControllerStart", "Game01/AvatarClimbingLogo",
		"Game01/Remaining/RemainingS", "Game01/Remaining/RemainingS_norm", "Game01/time/times", "Game01/time/times2",
		"Game01/time/times2_norm", "Game01/time/times_norm",
	};

	// Font name and pixel height.
	static readonly (string, float)[] Fonts =
	{
		("Font/MenuFont", 28), ("Font/OverlayFont", 22), ("Font/PointFont", 32),
		("Font/WideFont", 28), ("Font/WideFontSmall", 20), ("Font/MenuTitleFont", 40),
	};

	static readonly string[] Effects =
	{
		"Shader/BillboardGrass", "Shader/DeferredShading/CharPrimitive", "Shader/DeferredShading/DS_ParticleEffect",
		"Shader/DeferredShading/PointLight", "Shader/NormalMapping", "Shader/PixelMotionBlur", "Shader/SkySphere",
	};

	// The effects given to SpriteBatch.Begin.
	static readonly string[] SpriteEffects =
	{
		"Shader/BloomCombine", "Shader/BloomExtract", "Shader/DeferredShading/ClearGBuffer",
		"Shader/DeferredShading/CombineFinal", "Shader/DeferredShading/DS_BloomCombine",
		"Shader/DeferredShading/DirectionalLight", "Shader/GaussianBlur", "Shader/StopWatchTime",
	};

	// Every parameter any effect of the game is given, by kind (see Mgfx.Build).
	static readonly string[][] Parameters =
	{
		new[] { "World", "M" }, new[] { "View", "M" }, new[] { "Projection", "M" }, new[] { "ViewProjection", "M" },
		new[] { "ViewProjectionLast", "M" }, new[] { "WorldViewProjectionLast", "M" }, new[] { "WorldViewProjection", "M" },
		new[] { "InvertViewProjection", "M" }, new[] { "ViewInvert", "M" }, new[] { "ViewMatrix", "M" },
		new[] { "ProjectionMatrix", "M" },
		new[] { "Texture", "T" }, new[] { "NormalMap", "T" }, new[] { "Texture1", "T" }, new[] { "RenderTargetTexture", "T" },
		new[] { "CurFrameVelocityTexture", "T" }, new[] { "LastFrameVelocityTexture", "T" }, new[] { "DofTexture", "T" },
		new[] { "colorMap", "T" }, new[] { "normalMap", "T" }, new[] { "depthMap", "T" }, new[] { "dofMap", "T" },
		new[] { "lightMap", "T" }, new[] { "specularMap", "T" }, new[] { "BaseTexture", "T" }, new[] { "SkyboxTexture", "C" },
		new[] { "LightDirection", "V" }, new[] { "LightColor", "V" }, new[] { "AmbientColor", "V" },
		new[] { "DiffuseColor", "V" }, new[] { "BillboardWidth", "V" }, new[] { "BillboardHeight", "V" },
		new[] { "WindDirection", "V" }, new[] { "WindWaveSize", "V" }, new[] { "WindRandomness", "V" },
		new[] { "WindSpeed", "V" }, new[] { "WindAmount", "V" }, new[] { "WindTime", "V" },
		new[] { "AlphaTestDirection", "V" }, new[] { "MotionBlurCount", "V" }, new[] { "ReduceColor", "V" },
		new[] { "FocalPlane", "V" }, new[] { "HyperFocalDistance", "V" }, new[] { "MaxBlurFactor", "V" },
		new[] { "Color", "V" }, new[] { "lightDirection", "V" }, new[] { "cameraPosition", "V" }, new[] { "halfPixel", "V" },
		new[] { "lightSpecularPower", "V" }, new[] { "minAmbientColor", "V" }, new[] { "addAmbientColor", "V" },
		new[] { "BloomThreshold", "V" }, new[] { "BloomIntensity", "V" }, new[] { "BaseIntensity", "V" },
		new[] { "BloomSaturation", "V" }, new[] { "BaseSaturation", "V" }, new[] { "ViewportScale", "V" },
		new[] { "CurrentTime", "V" }, new[] { "Duration", "V" }, new[] { "DurationRandomness", "V" },
		new[] { "EndVelocity", "V" }, new[] { "Gravity", "V" }, new[] { "MinColor", "V" }, new[] { "MaxColor", "V" },
		new[] { "RotateSpeed", "V" }, new[] { "StartSize", "V" }, new[] { "EndSize", "V" },
		new[] { "TwelveKernel", "V12" }, new[] { "SampleWeights", "V15" }, new[] { "SampleOffsets", "V15" },
	};

	// Every technique the game selects; the first is the one an effect starts with.
	static readonly string[] Techniques =
	{
		"Default", "InstanceQuaternion", "InstanceQuaternion_NormalMapping", "NormalMapping", "Render", "Clear",
		"Instance", "CharPrimitive", "BloomCombine_DepthOfFiled", "BloomCombine_DepthOfFiled_MotionBlur",
		"BloomCombine_MotionBlur", "PostProcessMotionBlur_DepthOfFiled", "UsePS20ThirteenLookups",
	};

	// Map builds these names from its FloorType and InstanceObjectType members.
	static readonly string[] Floors =
	{
		"Floor00_00", "Floor00_01", "Floor00_02", "Floor00_03", "Floor00_04", "Floor00_05", "Floor00_06", "Floor00_07",
		"Floor00_08", "Floor01_00", "Floor01_01", "Floor01_02", "Floor01_03", "Floor01_04", "Floor01_05", "Floor01_06",
		"Floor01_07", "Floor02_00", "Floor02_01", "Floor02_02", "Floor03_00", "Floor03_01", "Floor03_02", "Floor03_03",
		"FloorStart", "FloorGoal",
		"InstanceObjectType00", "InstanceObjectType01", "InstanceObjectType10", "InstanceObjectType11",
		"InstanceObjectType20", "InstanceObjectType21", "InstanceObjectType30", "InstanceObjectType31",
		"InstanceObjectType40", "InstanceObjectType41", "InstanceObjectType50", "InstanceObjectType51",
		"InstanceObjectType60", "InstanceObjectType61", "InstanceObjectTypeFireBall",
	};

	// Models drawn through the game's own effects, with their part's Tag (the floors' effects come
	// from FloorMaterial's part of the same Tag).
	static readonly string[][] Models =
	{
		new[] { "Game01/FloorMaterial", "Mat_Normal" }, new[] { "Game01/StopWatch", "Time" },
		new[] { "Game01/GuidCheckPoint", "Remaining" }, new[] { "Game01/GuidStart", "" }, new[] { "Game01/GuidGoal", "" },
		new[] { "Game01/Pillar", "" }, new[] { "Game01/ResultBg", "" }, new[] { "Game01/ResultFloor", "" },
		new[] { "Game01/SystemBg", "" }, new[] { "Game01/SkySphere", "" }, new[] { "Game01/FloorEditCursor", "" },
		new[] { "Game01/FloorEditSelect", "" }, new[] { "Shader/DeferredShading/DeferredLighting_PointLightSphere", "" },
	};

	// The particle systems' settings; the additive ones are sparks, stars and fire.
	static readonly (string, bool)[] Particles =
	{
		("FloorSmoke", false), ("LandingSmoke", false), ("hit", true), ("star", true), ("Fire_00", true), ("Fire_01", true),
	};

	// CharacterBase.STATE names and the result clips.
	static readonly string[] Clips =
	{
		"Stand", "Crouch", "Walk", "Run", "Slip", "Landing", "TerminalFront", "TerminalBack", "Jump", "Gliding",
		"TriangleJump", "Caught", "Clamber", "Descend", "AttackFront", "JumpUpBreak", "JumpAttackFront", "DownFront",
		"DownBack", "DownLoopFront", "DownLoopBack", "DownNowFront", "DownNowBack", "DownUpFront", "DownUpBack", "Repair",
		"ResultStand", "ResultBoxtusyuto", "RunFront", "ResultWinner0", "ResultWinner1", "ResultWinner2", "ResultWinner3",
	};

	static readonly string[] Cues =
	{
		"bgm_game", "bgm_system", "se_attack", "se_blockbreak", "se_blockng", "se_blockrepair", "se_cancel",
		"se_checkpoint1", "se_checkpoint2", "se_checkpoint3", "se_checkpoint4", "se_clamber", "se_countdowngo",
		"se_countdownready", "se_courseout", "se_cursor", "se_down", "se_item", "se_jump", "se_landing", "se_ng", "se_ok",
		"se_slip", "se_winner",
	};

	static void Main(string[] args)
	{
		string root = args[0];
		string Asset(string name) => Path.Combine(root, name + ".xnb");

		foreach (string name in Textures)
			Xnb.BlankTexture(Asset(name));
		// The lobby lays its four player frames out by the frame's size.
		Xnb.BlankTexture(Asset("Common/join_frame"), 560, 240);
		Xnb.BlankTexture(Asset("Common/join_frame_cursor"), 560, 240);
		for (int i = 0; i < 10; i++)
			foreach (string name in new[] { "Game01/time/time" + i, "Game01/Remaining/Remaining" + i })
			{
				Xnb.BlankTexture(Asset(name));
				Xnb.BlankTexture(Asset(name + "_norm"));
			}
		Xnb.BlankCube(Asset("Game01/SkySphereTex"));

		foreach ((string name, float height) in Fonts)
			Font.Write(Asset(name), FontFile, height);

		// Unlike a per-effect pipeline build, every name in Effects gets these identical bytes, so
		// each effect declares all of Parameters and Techniques and draws nothing.
		byte[] mgfx = Mgfx.Build(Parameters, Techniques, false);
		foreach (string name in Effects)
			Xnb.EffectFile(Asset(name), mgfx);
		byte[] spriteMgfx = Mgfx.Build(Parameters, Techniques, true);
		foreach (string name in SpriteEffects)
			Xnb.EffectFile(Asset(name), spriteMgfx);

		foreach (string name in Floors)
			ModelXnb.Square(Asset("Game01/" + name), "Mat_Normal", mgfx);
		foreach (string[] model in Models)
			ModelXnb.Square(Asset(model[0]), model[1], mgfx);
		// Drawn through AsModel.Draw, which needs an effect with IEffectMatrices.
		ModelXnb.Square(Asset("Game01/PlateShadow"), "", null);
		ModelXnb.Motion(Asset("Game01/AvatarBone"), Clips);

		Xnb.BlankTexture(Asset("Game01/Particle/Particle"));
		foreach ((string name, bool additive) in Particles)
			Xnb.ParticleSettings(Asset("Game01/Particle/" + name), "Game01/Particle/Particle", additive);

		string sound = Path.Combine(root, "Sound");
		Xact.Settings(Path.Combine(sound, "Sound.xgs"), new[] { "Global", "Default", "Music" });
		// Category indices follow the list given to Settings: names starting with "bgm_" get 2
		// ("Music"), all others 1 ("Default"); none uses 0 ("Global").
		Xact.SoundBank(Path.Combine(sound, "Sound Bank.xsb"), Cues, Cues.Select(c => (ushort)(c.StartsWith("bgm_") ? 2 : 1)).ToArray());
		Xact.WaveBank(Path.Combine(sound, "Wave Bank.xwb"), "Wave Bank");
		Xact.WaveBank(Path.Combine(sound, "Stream Bank.xwb"), "Stream Bank");
	}
}
