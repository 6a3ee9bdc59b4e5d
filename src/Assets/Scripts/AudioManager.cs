/*
 * Loads a JSON list of sound definitions and their clips, attaches AudioSource components to scene
 * objects for chosen entries, and then sets their volume and pitch every frame from train and car
 * state. Start sets things up in a fixed order. LoadSounds fills the sounds array, and
 * CreateSources sorts the entries by their Set_To_Gameobject tag into the index fields and the
 * name map sounddict. Only after that are train whistle indices and per-train sources resolved.
 * Callers pass the stored integer indices to Play, Stop and the positional helpers. A pool of
 * twelve reusable 3D sources carries one-off positional effects, and a few coroutines fade looping
 * positional effects in and out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Singleton reached through AM. Awake replaces any earlier instance.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. OnDestroy clears it only while it still points at this instance.
    /// </summary>
    public static AudioManager AM;
    [NonSerialized] public float max_dummy_sound_distance = 300f;
	[NonSerialized] public float max_main_sound_distance = 1000f;

	/// <summary>
	/// Filled by LoadSounds. Every int index field below points into this array. A set_to_* call
	/// overwrites an entry's source each time it attaches a new AudioSource for that entry.
	/// </summary>
	[NonSerialized] public Sound[] sounds;

	/// <summary>
	/// Indices of the player train's looping layers, set in CreateSources when a matching tag is
	/// seen. Without such a tag a field keeps its default of 0.
	/// </summary>
	[HideInInspector] public int main_engine_source;
	[HideInInspector] public int main_engine_source_secondary;
	[HideInInspector] public int main_idle_source;
	[HideInInspector] public int main_brake_source;
	[HideInInspector] public int main_noise_source;

	/// <summary>
	/// Indices of one-shot and UI effects, matched by sound name in CreateSources. A name found
	/// under both the UI and positional tags, as bonus_speed_down can be, keeps the index of
	/// whichever entry comes later in the array.
	/// </summary>
	[HideInInspector] public int music;
	[HideInInspector] public int ambient;
	[HideInInspector] public int hit_hard;
	[HideInInspector] public int hit_soft;
	[HideInInspector] public int door_open;
	[HideInInspector] public int door_close;
	[HideInInspector] public int svistok;
	[HideInInspector] public int tifon;
	[HideInInspector] public int svistok_steam;
	[HideInInspector] public int bonus_speed_down;
	[HideInInspector] public int bonus_speed_up;
	[HideInInspector] public int wagon_hitch;
	[HideInInspector] public int alert_green;
	[HideInInspector] public int alert_yellow;
	[HideInInspector] public int alert_red;
	[HideInInspector] public int alert_opendoor;
	[HideInInspector] public int arrow_switch;
	[HideInInspector] public int side_switch;
	[HideInInspector] public int menu_click;
	[HideInInspector] public int blocker;
	[HideInInspector] public int objective_complete;
	[HideInInspector] public int wheels_break;
	[HideInInspector] public int mission_complete;
	[HideInInspector] public int mission_fail;
	[HideInInspector] public int switch_train;
	[HideInInspector] public int crane;
	[HideInInspector] public int repair;
	[HideInInspector] public int braker;
	[HideInInspector] public int main_rail_knock;
	[HideInInspector] public int rotation_switch_stop;
	[HideInInspector] public int rotation_switch_engine;
	[HideInInspector] public int thunder;
	[HideInInspector] public int thunder_long;
	[HideInInspector] public int brakedown;
	[HideInInspector] public int snowplow;
	[HideInInspector] public int snowplow_niz;
    [HideInInspector] public int snowplow_clean;
    [HideInInspector] public int speed_limit;
    [HideInInspector] public int track_repair;
    [HideInInspector] public int roughness_founded;
    [HideInInspector] public int raildirt_cleaner;
    /// <summary>
    /// Maps names of positional-tagged sounds to their indices. Add throws on a repeated name, and
    /// looking up a whistle name that was never tagged positional throws KeyNotFoundException.
    /// </summary>
    public Dictionary<string, int> sounddict = new Dictionary<string, int>();
	public MainTrain maintrain;
	/// <summary>
	/// Size of the pool of reusable 3D sources. When every one is busy, new positional requests are
	/// dropped.
	/// </summary>
	int num_of_Positional_sources = 12;
	DummyTrain[] dummytrains;
	Car[] cars;

	/// <summary>
	/// Parallel to dummytrains: element i belongs to dummytrains[i]. The car arrays below are
	/// parallel to cars in the same way.
	/// </summary>
	AudioSource[] DummyEngineSourse;
	AudioSource[] DummyBrakeSourse;
    AudioSource[] DummyKnockSource;

	AudioSource[] Positional_Sound;
	AudioSource[] CarEngineSourse;
	AudioSource[] CarBrakeSourse;
	AudioSource UI_Sound;
	AudioSource UI_Sound_Unpaused;

	/// <summary>
	/// Each dummy train's and car's near_main_status from the previous frame. Comparing against it
	/// lets Play and Stop run only on a change.
	/// </summary>
	bool[] near_main_status_last;
	bool[] car_near_main_status_last;

	/// <summary>
	/// Last seen dummy engine force and last seen car source volumes. Each frame compares against
	/// these so Play and Stop run only when a value changes.
	/// </summary>
	float[] Dummy_engine_force_mult_last;
	float[] car_engine_volume_last;
	float[] car_brake_volume_last;
	/// <summary>
	/// Brake input at the last Play or Stop of the player brake loop.
	/// </summary>
	float brake_force_mult_last;

	/// <summary>
	/// Scratch values for the engine volume ramp in Update. sqrt_engine_force_mult is refreshed
	/// only under cruise control and is also reused for the secondary engine.
	/// </summary>
	float playerEngineVolume;
	float sqrt_engine_force_mult;

	Main_train_sound_position mtsound;
	controls ctrl;

	/// <summary>
	/// Builds the positional pool and the two UI sources, then walks sounds once and routes each
	/// entry by its tag. The pereezd, dummy, car and blocker entries are skipped here because other
	/// methods attach their sources. The main_* tags get a source on Main_train_sound. UI and
	/// positional entries only record indices, since they play through shared sources. Any other
	/// tag gets a source on this object.
	/// </summary>
	void CreateSources()
	{
		// Master volume for every source that does not ignore the listener comes from the saved
		// effects volume.
		AudioListener.volume = GameObject.Find ("Interface Camera").GetComponent<controls> ().fxvolume_value;

		Positional_Sound = new AudioSource[num_of_Positional_sources];
		for (int i=0; i<num_of_Positional_sources; i++) {
			// The first pool source is added to an existing scene object, and the rest are clones
			// of it under the same parent. The scene must therefore contain Positional_sound_0.
			if (i == 0) {
				Positional_Sound [i] = GameObject.Find ("Positional_sound_0").AddComponent<AudioSource> ();
			} else {
				Positional_Sound [i] = Instantiate (Positional_Sound [0].gameObject).GetComponent<AudioSource> ();
				Positional_Sound [i].transform.parent = Positional_Sound [0].transform.parent;
				Positional_Sound [i].gameObject.name = "Positional_sound_" + i.ToString ();
			}
			// Fully 3D with linear falloff. Each play overwrites maxDistance.
			Positional_Sound [i].spatialBlend = 1f;
			Positional_Sound [i].maxDistance = 500f;
			Positional_Sound [i].rolloffMode = AudioRolloffMode.Linear;
			Positional_Sound [i].loop = false;
			Positional_Sound [i].playOnAwake = false;
		}
		UI_Sound = gameObject.AddComponent<AudioSource> ();
		UI_Sound.spatialBlend = 0f;
		UI_Sound.loop = false; 
		UI_Sound.playOnAwake = false;

		// ignoreListenerPause keeps this source audible while AudioListener.pause is true, which
		// Start sets right after setup.
		UI_Sound_Unpaused = gameObject.AddComponent<AudioSource> ();
		UI_Sound_Unpaused.spatialBlend = 0f;
		UI_Sound_Unpaused.loop = false; 
		UI_Sound_Unpaused.playOnAwake = false;
		UI_Sound_Unpaused.ignoreListenerPause = true;


		for(int s=0; s<sounds.Length; s++)
		{
			Sound sound = sounds[s];
			switch(sound.Set_To_Gameobject){
			// continue skips the shared source setup at the bottom of the loop, because these
			// sources are made per object later.
			case"pereezd":
				continue;
			case "dummy":
				continue;
			case"car":
				continue;
			case"main":
				if (maintrain.engine_sound == sound.name) {
					sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
					main_engine_source = s;
				}
				break;
			case "main_idle":
				sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
				main_idle_source = s;
				break;
			case "main_brake":
				sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
				main_brake_source = s;
				break;
			case "main_noise":
				sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
				main_noise_source = s;
				break;
			case "main_rail_knock":
				sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
				main_rail_knock = s;
				break;
			case "main_secondary_engine":
				sound.source = GameObject.Find ("Main_train_sound").AddComponent<AudioSource>();
				main_engine_source_secondary = s;
				break;
			case "blocker":
				blocker = s;
				continue;
            // UI sounds play through UI_Sound with PlayOneShot, so only their index is stored.
            case "UI":
                switch (sound.name)
                {
                    case "alert_green":
                        alert_green = s;
                        break;
                    case "alert_yellow":
                        alert_yellow = s;
                        break;
                    case "alert_red":
                        alert_red = s;
                        break;
                    case "alert_opendoor":
                        alert_opendoor = s;
                        break;
                    case "bonus_speed_down":
                        bonus_speed_down = s;
                        break;
                    case "arrow_switch":
                        arrow_switch = s;
                        break;
                    case "side_switch":
                        side_switch = s;
                        break;
                    case "menu_click":
                        menu_click = s;
                        break;
                    case "objective_complete":
                        objective_complete = s;
                        break;
                    case "mission_complete":
                        mission_complete = s;
                        break;
                    case "mission_fail":
                        mission_fail = s;
                        break;
                    case "switch_train":
                        switch_train = s;
                        break;
                    case "speed_limit":
                        speed_limit = s;
                        break;
                    default:
                        break;
                    }
                    continue;
            // Positional sounds borrow pool sources. The name also goes into sounddict so train
            // whistles can be resolved by name in Start.
            case "positional":
				sounddict.Add (sound.name, s);
			switch (sound.name) {
			case "hit_hard":
				hit_hard = s;
				break;
			case "hit_soft":
				hit_soft = s;
				break;
			case "door_open":
				door_open = s;
				break;
			case "door_close":
				door_close = s;
				break;
			case "bonus_speed_down":
				bonus_speed_down = s;
				break;
			case "bonus_speed_up":
				bonus_speed_up = s;
				break;
			case "wagon_hitch":
				wagon_hitch = s;
				break;
			case "svistok":
				svistok = s;
				break;
			case "tifon":
				tifon = s;
				break;
			case "svistok_steam":
				svistok_steam = s;
				break;

			case "train_crane":
				crane = s;
				break;
			case "train_repair":
				repair = s;
				break;
			case "braker":
				braker = s;
				break;
			case "rotation_switch_stop":
				rotation_switch_stop = s;
				break;
			case "rotation_switch_engine":
				rotation_switch_engine = s;
				break;
			case "thunder":
				thunder = s;
				break;
			case "thunder_long":
				thunder_long = s;
				break;
			case "brakedown":
				brakedown = s;
				break;
			case "snowplow_clean":
				snowplow_clean = s;
				break;
			case "snowplow":
				snowplow = s;
				break;
			case "snowplow_niz":
				snowplow_niz = s;
				break;
			case "wheelset_slider":
				wheels_break = s;
				break;
            case "track_repair":
                track_repair = s;
                break;
            case "roughness_founded":
                    roughness_founded = s;
                    break;
            case "raildirt_cleaner":
                    raildirt_cleaner = s;
                    break;
                default:
					break;
				}
				continue;
			// Any other tag gets its own source on the manager object.
			default:
				sound.source = gameObject.AddComponent<AudioSource>();
				break;
			}
			// Music is scaled by the saved music setting and ignores both the listener pause and
			// the listener volume. It therefore keeps playing at its own level when the game
			// pauses or effects are turned down.
			switch (sound.name) {
			case "main_music":
				sound.source.volume = sound.volume * GameObject.Find ("Interface Camera").GetComponent<controls>().musicvolume_value;
				sound.source.ignoreListenerPause = true;
				sound.source.ignoreListenerVolume = true;
				music = s;
				break;
			case "ambient":
				ambient = s;
				break;
			}
			// The main case with a non-matching engine name assigns no source, and this check
			// keeps such entries out of the setup below.
			if (sound.source) {
				sound.source.clip = sound.clip;
				// Music keeps the scaled volume set above instead of its raw volume.
				if (sound.name != "main_music") {
					sound.source.volume = sound.volume;
				}
				sound.source.pitch = sound.pitch;
				sound.source.loop = sound.loop;
				sound.source.playOnAwake = sound.play_on_awake;

				sound.source.spatialBlend = sound.spatial_blend;
				sound.source.maxDistance = sound.maxDistance;
				sound.source.rolloffMode = AudioRolloffMode.Linear;
			}
		}
	}


	/// <summary>
	/// Linear search by name that returns the first match, or -1 when nothing matches.
	/// </summary>
	public int find_sound_num(string name)
	{
		for (int i = 0; i < sounds.Length; i++)
			if (sounds [i].name == name)
				return i;
			return -1;
	}

	/// <summary>
	/// Adds a source for the named sound to the dummy's middle child, so 5 children give child 2,
	/// and scales the pitch by pitchMult. Each call overwrites the Sound's source field, so the
	/// returned reference is what identifies the dummy's source. An unknown name leaves s null, and
	/// the next line then throws.
	/// </summary>
	public AudioSource set_to_dummy (GameObject dummy, string name, float pitchMult) {
		Sound s = Array.Find (sounds, sound => sound.name == name);
		int childcount = dummy.transform.childCount;
		s.source = dummy.transform.GetChild(childcount/2).gameObject.AddComponent<AudioSource>();
		
		s.source.clip = s.clip;
		s.source.volume = s.volume;
		s.source.pitch = s.pitch * pitchMult;
		s.source.loop = s.loop;
		s.source.playOnAwake = s.play_on_awake;

		s.source.spatialBlend = s.spatial_blend;
		s.source.maxDistance = s.maxDistance;
		s.source.rolloffMode = AudioRolloffMode.Linear;
		return s.source;
	}
		
	/// <summary>
	/// Works like set_to_dummy, but uses the car's first child and adds a random pitch offset in
	/// [-0.2, 0.2]. A base pitch of 1 becomes something between 0.8 and 1.2, so cars sharing a clip
	/// differ slightly.
	/// </summary>
	public AudioSource set_to_car (GameObject car, string name) {
		Sound s = Array.Find (sounds, sound => sound.name == name);
		s.source = car.transform.GetChild(0).gameObject.AddComponent<AudioSource>();

		s.source.clip = s.clip;
		s.source.volume = s.volume;
        s.source.pitch = s.pitch + Random.Range(-0.2f,0.2f);
		s.source.loop = s.loop;
		s.source.playOnAwake = s.play_on_awake;

		s.source.spatialBlend = s.spatial_blend;
		s.source.maxDistance = s.maxDistance;
		s.source.rolloffMode = AudioRolloffMode.Linear;
		return s.source;
	}

    /// <summary>
    /// Gives each active child of tupiki its own copy of the blocker sound at a tenth of its
    /// volume, starts it and hands it to that child's Blocker. Inactive children get no source, and
    /// nothing happens when tupiki is absent.
    /// </summary>
    void set_to_blockers() {
		if (GameObject.Find ("tupiki"))
			for (int i = 0; i < GameObject.Find ("tupiki").transform.childCount; i++) {
				Sound s = sounds [blocker];
				if (GameObject.Find ("tupiki").transform.GetChild (i).gameObject.activeSelf) {
					s.source = GameObject.Find ("tupiki").transform.GetChild (i).gameObject.AddComponent<AudioSource> ();
					s.source.clip = s.clip;
					s.source.volume = s.volume * 0.1f;
					s.source.pitch = s.pitch;
					s.source.loop = s.loop;
					s.source.playOnAwake = s.play_on_awake;

					s.source.spatialBlend = s.spatial_blend;
					s.source.maxDistance = s.maxDistance;
					s.source.rolloffMode = AudioRolloffMode.Linear;
					s.source.Play ();
					GameObject.Find ("tupiki").transform.GetChild (i).gameObject.GetComponent<Blocker> ().audiosource = s.source;
				}
			}
	}

	/// <summary>
	/// Attaches the sound named pereezd directly to the given object and returns its source.
	/// </summary>
	public AudioSource set_to_pereezd (GameObject pereezd) {
		Sound s = Array.Find (sounds, sound => sound.name == "pereezd");
		s.source = pereezd.AddComponent<AudioSource>();

		s.source.clip = s.clip;
		s.source.volume = s.volume;
		s.source.pitch = s.pitch;
		s.source.loop = s.loop;
		s.source.playOnAwake = s.play_on_awake;

		s.source.spatialBlend = s.spatial_blend;
		s.source.maxDistance = s.maxDistance;
		s.source.rolloffMode = AudioRolloffMode.Linear;
		return s.source;
	}
	/// <summary>
	/// Same setup as set_to_pereezd for any sound name. The returned source belongs to the given
	/// object.
	/// </summary>
	public AudioSource set_to_object (GameObject obj, string soundName) {
		Sound s = Array.Find (sounds, sound => sound.name == soundName);
		s.source = obj.AddComponent<AudioSource>();

		s.source.clip = s.clip;
		s.source.volume = s.volume;
		s.source.pitch = s.pitch;
		s.source.loop = s.loop;
		s.source.playOnAwake = s.play_on_awake;

		s.source.spatialBlend = s.spatial_blend;
		s.source.maxDistance = s.maxDistance;
		s.source.rolloffMode = AudioRolloffMode.Linear;
		return s.source;
	}


		/// <summary>
		/// Needs an index whose entry got its own source. UI and positional entries have none and
		/// play through shared sources instead.
		/// </summary>
		public void Play (int num) {
			sounds [num].source.Play ();
		}

	public void Stop (int num) {
		sounds [num].source.Stop ();
	}
    /// <summary>
    /// ctrl.timer at the last accepted positional request. Both throttled methods share it, so a
    /// call of one kind can suppress the next call of another.
    /// </summary>
    float timer_last = 0f;
    /// <summary>
    /// Finds the first idle pool source, moves it onto the target and parents it there so it
    /// follows, then plays the clip once. A request within 0.3 of the last accepted ctrl.timer is
    /// dropped, so calls at 5.0 and 5.2 play only the first. A request made while all twelve
    /// sources are busy is also dropped.
    /// </summary>
    public void Play_Positional_Sound_Parented (int num, GameObject gameobject, float distance, float volume) {
		if (Mathf.Abs (timer_last - ctrl.timer) < 0.3f)
			return;
		timer_last = ctrl.timer;
		for (int i = 0; i < num_of_Positional_sources; i++) {
			if (!Positional_Sound [i].isPlaying) {
				Positional_Sound [i].gameObject.transform.position = gameobject.transform.position;
				Positional_Sound [i].gameObject.transform.parent = gameobject.transform;

				Positional_Sound [i].maxDistance = distance;
				Positional_Sound [i].volume = volume;
				Positional_Sound [i].pitch = sounds [num].pitch;
				Positional_Sound [i].loop = false;
				Positional_Sound [i].PlayOneShot (sounds [num].clip);
				return;
			}
		}
	}
	/// <summary>
	/// Loads a clip onto an idle pool source at zero volume and starts the coroutine that matches
	/// the sound index. That coroutine plays, fades and stops the source. No throttle applies here.
	/// An index that matches no coroutine leaves the source unplayed, so the next request can reuse
	/// it.
	/// </summary>
	public void Play_Positional_Sound_Parented_by_Type (int num, GameObject gameobject, float distance, float volume) {
		for (int i = 0; i < num_of_Positional_sources; i++) {
			if (!Positional_Sound [i].isPlaying) {
				Positional_Sound [i].gameObject.transform.position = gameobject.transform.position;
				Positional_Sound [i].gameObject.transform.parent = gameobject.transform;

				Positional_Sound [i].maxDistance = distance;
				Positional_Sound [i].volume = 0f;

				Positional_Sound [i].clip = sounds [num].clip;
				Positional_Sound [i].loop = sounds [num].loop;
				Positional_Sound [i].pitch = sounds [num].pitch;

				if (num == rotation_switch_engine) {
					StartCoroutine (PlayRotationSwitchEngine (i, volume));
				}
                if (num == snowplow_clean)
                {
				    StartCoroutine(PlaySnowplowClean(i, volume));
                }
                if (num == wheels_break) {
                    StartCoroutine(PlayWheelsBreakDown(i, volume));
                }
                if (num == raildirt_cleaner)
                {
                    StartCoroutine(PlayRailDirtCleanerSound(i, volume));
                }
                return;
			}
		}
	}

    /// <summary>
    /// Fades in at one volume unit per second up to volume and holds while the source's parent
    /// stays active in the hierarchy. It then fades out twice as fast and stops. With volume 0.5,
    /// the fade-in takes 0.5 s and the fade-out 0.25 s.
    /// </summary>
    IEnumerator PlayRailDirtCleanerSound(int source_index, float volume) {
        Positional_Sound[source_index].Play();
        while (Positional_Sound[source_index].volume < volume) {
            Positional_Sound[source_index].volume += Time.deltaTime ;
            Positional_Sound[source_index].volume = Mathf.Clamp(Positional_Sound[source_index].volume, 0f, volume);
            yield return null;

        }
        // Depends on the parenting done in Play_Positional_Sound_Parented_by_Type.
        while (Positional_Sound[source_index].gameObject.transform.parent.gameObject.activeInHierarchy)
        {
            yield return null;
        }
        while (Positional_Sound[source_index].volume>0f)
        {
            Positional_Sound[source_index].volume -= (2*Time.deltaTime);
            Positional_Sound[source_index].volume = Mathf.Clamp(Positional_Sound[source_index].volume, 0f, volume);
            yield return null;
        }
        Positional_Sound[source_index].Stop();

    }

    /// <summary>
    /// Ramps up toward volume while rotation_switch.RS reports rotation, and stops with no fade-out
    /// as soon as it does not. If rotation has already ended, the sound stops within the same call.
    /// </summary>
    IEnumerator PlayRotationSwitchEngine(int source_index, float volume)
    {
        Positional_Sound[source_index].Play();
        while (rotation_switch.RS.is_rotating){
            Positional_Sound[source_index].volume += Time.deltaTime ;
            Positional_Sound[source_index].volume = Mathf.Clamp(Positional_Sound[source_index].volume, 0f, volume);
            yield return null;

        }
        Positional_Sound[source_index].Stop();
    }
    /// <summary>
    /// Current level of the snowplow clean fade. Each start resets it to 0.05 and the end sets it
    /// to 0, and overlapping runs share this one field.
    /// </summary>
    public float snowplowVolume;
    /// <summary>
    /// Starts near 0.05, capped by volume, and falls 0.6 per second until it reaches 0.01, which
    /// takes about 0.07 s, then stops. The volume argument acts only as a cap.
    /// </summary>
    IEnumerator PlaySnowplowClean(int source_index, float volume)
    {
        Positional_Sound[source_index].Play();
        snowplowVolume = 0.05f;
        while (snowplowVolume > 0.01f)
        {
            snowplowVolume -= Time.deltaTime * 0.6f;
            snowplowVolume = Mathf.Clamp(snowplowVolume, 0f, volume);

            Positional_Sound[source_index].volume = snowplowVolume;
            yield return null;
        }
        snowplowVolume = 0f;
        Positional_Sound[source_index].Stop();
    }

    /// <summary>
    /// Loops while the player train has a broken-wheel wagon and ties loudness and pitch to speed
    /// every frame. At speed 50 with volume 1, volume becomes 0.4 and pitch Lerp(0.5, 3.5, 0.35) =
    /// 1.55. Pitch reaches 3.5 at about speed 143.
    /// </summary>
    IEnumerator PlayWheelsBreakDown(int source_index, float volume)
    {
        Positional_Sound[source_index].Play();
        while (maintrain.contains_broken_wheels_wagon)
        {
            Positional_Sound[source_index].volume = maintrain.speed * 0.008f* volume;
            Positional_Sound[source_index].pitch = Mathf.Lerp(0.5f, 3.5f, maintrain.speed * 0.007f);
            yield return null;
        }

        Positional_Sound[source_index].Stop();
    }
    /// <summary>
    /// World-position variant. It unparents the pool source so it stays where it is placed. Its 0.1
    /// throttle is shorter than the parented variant's, but both use timer_last.
    /// </summary>
    public void Play_Positional_Sound (int num, Vector3 pos, float distance, float volume) {
		if (Mathf.Abs (timer_last - ctrl.timer) < 0.1f)
			return;
		timer_last = ctrl.timer;


		for (int i = 0; i<num_of_Positional_sources; i++) {
			if (!Positional_Sound [i].isPlaying) {
				Positional_Sound [i].gameObject.transform.parent = null;
				Positional_Sound [i].gameObject.transform.position = pos;

				Positional_Sound [i].maxDistance = distance;
				Positional_Sound [i].volume = volume;
				Positional_Sound [i].pitch = sounds [num].pitch;
				Positional_Sound [i].loop = false;
				Positional_Sound [i].PlayOneShot (sounds [num].clip);
				return;
			}
		}
	}
	/// <summary>
	/// Same as the overload above, but starts the clip with Play from offset time in seconds
	/// instead of PlayOneShot. The clip stays assigned on the pool source afterwards.
	/// </summary>
	public void Play_Positional_Sound (int num, Vector3 pos, float distance, float volume, float time) {
		if (Mathf.Abs (timer_last - ctrl.timer) < 0.1f)
			return;
		timer_last = ctrl.timer;


		for (int i = 0; i<num_of_Positional_sources; i++) {
			if (!Positional_Sound [i].isPlaying) {
				Positional_Sound [i].gameObject.transform.parent = null;
				Positional_Sound [i].gameObject.transform.position = pos;

				Positional_Sound [i].maxDistance = distance;
				Positional_Sound [i].volume = volume;
				Positional_Sound [i].pitch = sounds [num].pitch;

				Positional_Sound [i].clip = sounds [num].clip;
				Positional_Sound [i].time = time;

				Positional_Sound [i].loop = false;
				Positional_Sound [i].Play ();
				return;
			}
		}
	}

	/// <summary>
	/// All UI sounds share one 2D source. PlayOneShot lets them overlap and scales each by
	/// volumescale.
	/// </summary>
	public void Play_UI_Sound (int num, float volumescale = 1f) {
		UI_Sound.PlayOneShot (sounds [num].clip, volumescale);
	}
	/// <summary>
	/// For sounds that must be heard while the listener is paused.
	/// </summary>
	public void Play_UI_Sound_Unpaused (int num) {
		UI_Sound_Unpaused.PlayOneShot (sounds [num].clip);
	}
	/// <summary>
	/// Detaches the player train sound holder and every pool source from their parents and mutes
	/// the pool. Sources already playing go on at zero volume and stay busy until their clips end.
	/// </summary>
	public void SourcesParentToWorld () {
		mtsound.ParentToWorld ();
		for (int i = 0; i < num_of_Positional_sources; i++) {
			Positional_Sound [i].transform.parent = null;
			Positional_Sound [i].volume = 0f;
		}
	}

	/// <summary>
	/// Swaps the player engine loop to the clip at maintrain.engine, an index set in Start or
	/// SetAddedMaintrainSounds. Stopping before assigning restarts the loop from the start. If the
	/// knock loop is not playing, the knock, idle and noise loops are started with it.
	/// </summary>
	public void Switch_Main_Train_Sound () {
		if (!mtsound.gameObject.activeInHierarchy) {
			mtsound.ForceUpdate ();
		}
		sounds [main_engine_source].source.Stop ();
		sounds [main_engine_source].source.clip = sounds [maintrain.engine].clip;
		sounds [main_engine_source].source.Play ();
		if (!sounds [main_rail_knock].source.isPlaying) {
			sounds [main_rail_knock].source.Play ();
			sounds [main_idle_source].source.Play ();
			sounds [main_noise_source].source.Play ();
		}
	}
	/// <summary>
	/// Loads another engine's clip into the secondary source at zero volume. Update ramps that
	/// source while ctrl.soundSecondaryEngineIndex is not -1.
	/// </summary>
	public void Switch_Main_Train_Sound_Secondary (int engine) {
		sounds [main_engine_source_secondary].source.volume = 0f;
		sounds [main_engine_source_secondary].source.Stop ();
		sounds [main_engine_source_secondary].source.clip = sounds [engine].clip;
		sounds [main_engine_source_secondary].source.Play ();
	}
	public void Stop_Main_Train_Sound_Secondary () {
		sounds [main_engine_source_secondary].source.volume = 0f;
		sounds [main_engine_source_secondary].source.Stop ();
	}
	/// <summary>
	/// Resolves engine and whistle indices for one MainTrain the way Start does. The whistle names
	/// must be positional-tagged, or sounddict throws.
	/// </summary>
	public void SetAddedMaintrainSounds (MainTrain mt) {
		mt.engine = find_sound_num (mt.engine_sound);
		mt.svistok = sounddict [mt.svistok_sound];
		mt.tifon = sounddict [mt.tifon_sound];
	}

	/// <summary>
	/// A newer instance destroys the previous AudioManager component and takes its place. When that
	/// component's OnDestroy runs, AM already points elsewhere, so it is left alone.
	/// </summary>
	private void Awake () {
		if (AM != null) {
			Destroy (AM);
			AM = this;
		} else {
			AM = this;
		}
	}
	void OnDestroy()
    {
        if (AM == this)
        {
            AM = null;
        }
    }
    /// <summary>
    /// Reads the Sounds text asset as a JSON array of Sound entries and loads each clip from
    /// sounds/ by filename. A missing file leaves that clip null here instead of failing.
    /// </summary>
    void LoadSounds()
	{
		TextAsset json = Resources.Load<TextAsset>("Sounds");
		sounds = JsonHelper.FromJson<Sound>(json.text);

		for (int i = 0; i < sounds.Length; i++)
		{
			sounds[i].clip = Resources.Load("sounds/" + sounds[i].filename, typeof(AudioClip)) as AudioClip;
		}
		
	}

	/// <summary>
	/// The order matters: sounds must be loaded and CreateSources run before the sounddict lookups
	/// and set_to_* calls. The listener is paused during setup, so only sources that ignore the
	/// pause, such as music and the unpaused UI source, can be heard until it is unpaused.
	/// </summary>
	void Start () {
		LoadSounds ();
		ctrl = GameObject.Find ("Interface Camera").GetComponent<controls>();
		maintrain = GameObject.Find ("train").GetComponent<MainTrain> ();
		mtsound = transform.Find ("Main_train_sound").GetComponent<Main_train_sound_position> ();
		CreateSources ();


		// Every MainTrain in the scene gets its indices, not only the one on the object named
		// train.
		MainTrain[] mtrains = FindObjectsOfType<MainTrain> ();
		for (int i = 0; i < mtrains.Length; i++) {
			mtrains [i].engine = find_sound_num (mtrains [i].engine_sound);
			mtrains [i].svistok = sounddict [mtrains [i].svistok_sound];
			mtrains [i].tifon = sounddict [mtrains [i].tifon_sound];
		}
		AudioListener.pause = true;
		dummytrains = FindObjectsOfType <DummyTrain> ();
		DummyEngineSourse = new AudioSource[dummytrains.Length];
		DummyBrakeSourse = new AudioSource[dummytrains.Length];
        DummyKnockSource = new AudioSource[dummytrains.Length];
        near_main_status_last = new bool[dummytrains.Length];
		Dummy_engine_force_mult_last = new float[dummytrains.Length];
		// Each dummy gets engine, knock and brake sources on its middle child, all muted. Engine
		// and knock play at once only if the dummy starts near the main train, and the brake waits
		// for Update.
		for (int i = 0; i < dummytrains.Length; i++) {
			dummytrains [i].svistok = sounddict [dummytrains [i].svistok_sound];
			dummytrains [i].tifon = sounddict [dummytrains [i].tifon_sound];
			near_main_status_last [i] = dummytrains [i].near_main_status;
			DummyEngineSourse [i] = set_to_dummy (dummytrains [i].gameObject, dummytrains [i].engine_sound, dummytrains [i].enginePitchMin);
			DummyEngineSourse [i].volume = 0f;
			DummyKnockSource [i] = set_to_dummy (dummytrains [i].gameObject, "rail_knock_dummy", 1f);
			DummyKnockSource [i].volume = 0f;
			if (near_main_status_last [i]) {
				DummyEngineSourse [i].Play ();
				DummyKnockSource [i].Play ();
			}
			DummyBrakeSourse [i] = set_to_dummy (dummytrains [i].gameObject, "dummybrake", 1f);
			DummyBrakeSourse [i].volume = 0f;
		}
		cars = FindObjectsOfType <Car> ();
		CarEngineSourse = new AudioSource[cars.Length];
		CarBrakeSourse = new AudioSource[cars.Length];
		car_near_main_status_last = new bool[cars.Length];
		car_engine_volume_last = new float[cars.Length];
		car_brake_volume_last = new float[cars.Length];
		for (int i = 0; i < cars.Length; i++) {
			car_near_main_status_last [i] = cars [i].near_main_status;
			CarEngineSourse [i] = set_to_car (cars [i].gameObject, cars [i].engine_sound);
			CarEngineSourse [i].volume = 0f;
			if (car_near_main_status_last [i]) {
				CarEngineSourse [i].Play ();
			}
			CarBrakeSourse [i] = set_to_car (cars [i].gameObject,"carbrake");
			CarBrakeSourse [i].volume = 0f;
		}
		set_to_blockers ();
		// Music starts only when the saved music setting is above 0.05.
		if (GameObject.Find ("Interface Camera").GetComponent<controls> ().musicvolume_value > 0.05f)
        {

            Play(music);
        }


		// The player train loops start muted and Update fades them in. The brake loop is started
		// only by Update when the brake input changes enough.
		Play (ambient);
		sounds [main_engine_source].source.Play ();
		sounds [main_engine_source].source.volume = 0f;
		sounds [main_idle_source].source.Play ();
		sounds [main_noise_source].source.Play ();
		sounds [main_noise_source].source.volume = 0f;
		sounds [main_brake_source].source.volume = 0f;
		sounds [main_rail_knock].source.Play ();
		sounds [main_rail_knock].source.volume = 0f;
	}
	/// <summary>
	/// Runs every frame. It ramps the player train layers from maintrain input and speed, drives
	/// the secondary engine, then updates the dummy trains and cars that are near the main train.
	/// </summary>
	private void Update () {
		playerEngineVolume = sounds [main_engine_source].source.volume;
		// Under cruise control the engine volume moves at a third of the normal rate and rises
		// only while below the square root of engine force, so a force of 0.25 caps the rise at
		// 0.5. Otherwise it moves one unit per second, up when force times power is positive and
		// down otherwise. AudioSource clamps the result to 0..1.
		if(ctrl.cruise_control_is_controlling)
        {
            sqrt_engine_force_mult = Mathf.Sqrt(maintrain.engine_force_mult);
            if (playerEngineVolume < sqrt_engine_force_mult)
            {
                playerEngineVolume += maintrain.engine_force_mult* maintrain.power_mult > 0f ? Time.deltaTime * 0.33f : -Time.deltaTime * 0.33f;
            }
            else
            {
                playerEngineVolume -= Time.deltaTime * 0.33f;
            }
        }
        else
        {
            playerEngineVolume += maintrain.engine_force_mult* maintrain.power_mult > 0f ? Time.deltaTime : -Time.deltaTime;

        }
        sounds [main_engine_source].source.volume = playerEngineVolume;
		// Pitch follows speed as a fraction of max speed through max_speed_invert, so half of max
		// speed gives the middle of the pitch range.
		sounds [main_engine_source].source.pitch = Mathf.Lerp (maintrain.enginePitchMin, maintrain.enginePitchMax, maintrain.speed * maintrain.max_speed_invert);
		// Idle fades out as speed rises to 10, and noise fades in up to speed 100. Lerp clamps
		// beyond those points.
		sounds [main_idle_source].source.volume = Mathf.Lerp (1f, 0f, maintrain.speed*0.1f);
		sounds [main_noise_source].source.volume = Mathf.Lerp (0f, 1f, maintrain.speed*0.01f);
		sounds [main_brake_source].source.volume += maintrain.brake_force_mult > 0f ? Time.deltaTime : -Time.deltaTime;

		// Knock reaches full volume by speed 10, then thins toward 0.2 near speed 143. At speed
		// 70, volume is 1 × 0.608 = 0.608 and pitch is Lerp(0.3, 2.2, 0.49) = 1.231.
		sounds [main_rail_knock].source.volume = Mathf.Lerp (0, 1f, maintrain.speed*0.1f) * Mathf.Lerp(1f, 0.2f, maintrain.speed*0.007f);
		sounds [main_rail_knock].source.pitch = Mathf.Lerp (0.3f, 2.2f, maintrain.speed*0.007f);

		// During a crash brake the loops lose 2 units per second, and knock is cut to 40% of this
		// frame's speed-based level.
		if (maintrain.crash_brake_force > 0) {
			sounds [main_engine_source].source.volume -= 2f * Time.deltaTime;
			sounds [main_idle_source].source.volume -= 2f * Time.deltaTime;
			sounds [main_noise_source].source.volume -= 2f * Time.deltaTime;
			sounds [main_brake_source].source.volume -= 2f * Time.deltaTime;
			sounds [main_engine_source_secondary].source.volume -= 2f * Time.deltaTime;
			sounds [main_rail_knock].source.volume *= 0.4f;
		}
		// Plays or stops the brake loop only when brake input moves by more than 0.8 since the
		// last switch, so small changes don't restart it. Going from 0 to 1 plays it, and going
		// from 1 back to 0 stops it.
		if (Mathf.Abs(brake_force_mult_last-maintrain.brake_force_mult)>0.8f){
			brake_force_mult_last = maintrain.brake_force_mult;
			if (brake_force_mult_last > 0) {
				sounds [main_brake_source].source.Play ();
			} else {
				sounds [main_brake_source].source.Stop ();
			}
		}

		// Below speed 10 the brake volume is multiplied by speed/10 every frame, so it dies out
		// fast as the train halts. At speed 5 it is halved each frame.
		if (maintrain.speed < 10f)
			sounds [main_brake_source].source.volume *= maintrain.speed * 0.1f;
		// -1 means there is no secondary engine. Otherwise the index picks the train in
		// ctrl.mainTrainsInCurrentTrain whose force, power and pitch range drive the secondary
		// source, while speed still comes from maintrain.
		if (ctrl.soundSecondaryEngineIndex != -1) {
            if (ctrl.cruise_control_is_controlling)
            {
                playerEngineVolume = sounds[main_engine_source_secondary].source.volume;
                // The cap reuses sqrt_engine_force_mult from the player train, computed earlier
                // this frame under the same cruise-control condition.
                if (playerEngineVolume < sqrt_engine_force_mult)
                {
                    playerEngineVolume += ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].engine_force_mult * ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].power_mult > 0f ? Time.deltaTime * 0.33f : -Time.deltaTime * 0.33f;
                }
                else
                {
                    playerEngineVolume -= Time.deltaTime * 0.33f;
                }
                sounds[main_engine_source_secondary].source.volume = playerEngineVolume;
            }
            else
            {
                sounds[main_engine_source_secondary].source.volume += ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].engine_force_mult * ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].power_mult > 0f ? Time.deltaTime : -Time.deltaTime;

            }
            sounds [main_engine_source_secondary].source.pitch = Mathf.Lerp (ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].enginePitchMin, ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].enginePitchMax, maintrain.speed * ctrl.mainTrainsInCurrentTrain[ctrl.soundSecondaryEngineIndex].max_speed_invert);
		}
		// For each dummy, a change in near_main_status starts or stops its sources. While it is
		// near, engine and brake swap whenever the force changes, and the volumes ramp.
		for (int i = 0; i < dummytrains.Length; i++) {
			if (near_main_status_last [i] != dummytrains [i].near_main_status) {
				near_main_status_last [i] = dummytrains [i].near_main_status;
				if (near_main_status_last [i]) {
					// Play runs only when isActiveAndEnabled is true, so a source whose object is
					// inactive is not played.
					if (dummytrains [i].engine_force_mult > 0f) {
						if (DummyEngineSourse [i].isActiveAndEnabled)
							DummyEngineSourse [i].Play ();
					} else {
						if (DummyBrakeSourse [i].isActiveAndEnabled)
						DummyBrakeSourse [i].Play ();
					}
					if (DummyKnockSource [i].isActiveAndEnabled)
						DummyKnockSource [i].Play ();
				} else {
					DummyEngineSourse [i].Stop ();
					DummyBrakeSourse [i].Stop ();
					DummyKnockSource [i].Stop ();
				}
			}

			if (dummytrains [i].near_main_status) {
				// Exact float comparison: any change in engine force triggers the swap, however
				// small.
				if (Dummy_engine_force_mult_last [i] != dummytrains [i].engine_force_mult) {
					Dummy_engine_force_mult_last [i] = dummytrains [i].engine_force_mult;
					if (Dummy_engine_force_mult_last [i] > 0f) {
						if (DummyEngineSourse [i].isActiveAndEnabled)
							DummyEngineSourse [i].Play ();
						DummyBrakeSourse [i].Stop ();
					} else {
						DummyEngineSourse [i].Stop ();
						if (DummyBrakeSourse [i].isActiveAndEnabled)
						    DummyBrakeSourse [i].Play ();
					}
				}
                // Knock uses the same speed curves as the player train. Below speed 0.1 it is
                // stopped rather than muted.
                if (dummytrains[i].speed>0.1f)
                {
                    DummyKnockSource[i].volume = Mathf.Lerp(0, 1f, dummytrains[i].speed * 0.1f) * Mathf.Lerp(1f, 0.2f, dummytrains[i].speed * 0.007f);
                    DummyKnockSource[i].pitch = Mathf.Lerp(0.3f, 2.2f, dummytrains[i].speed * 0.007f);
                    if (!DummyKnockSource[i].isPlaying)
                        if (DummyKnockSource[i].isActiveAndEnabled)
                            DummyKnockSource[i].Play();
                }
                else
                {
                    if (DummyKnockSource[i].isPlaying)
                        DummyKnockSource[i].Stop();
                }

                // Engine and brake volumes move in opposite directions at one unit per second, so
                // one fades in while the other fades out.
                DummyEngineSourse [i].volume += dummytrains [i].engine_force_mult * dummytrains [i].power_mult > 0f ? Time.deltaTime : -Time.deltaTime;
				DummyBrakeSourse [i].volume -= dummytrains [i].engine_force_mult * dummytrains [i].power_mult > 0f ? Time.deltaTime : -Time.deltaTime;
				if (dummytrains [i].speed < 10f) {
					DummyBrakeSourse [i].volume *= dummytrains [i].speed * 0.1f;
				}
				if (dummytrains [i].crash_brake_force > 0) {
					DummyEngineSourse [i].volume -= 2f * Time.deltaTime;
					DummyBrakeSourse [i].volume -= 2f * Time.deltaTime;
                    DummyKnockSource[i].volume *= 0.4f;
                }
			}
		}
		// For each car, a change in near_main_status starts the engine or brake source according
		// to engine force, or stops both. While the car is near, Play and Stop follow whether each
		// volume has moved above zero or down to it since last frame.
		for (int i = 0; i < cars.Length; i++) {
			if (car_near_main_status_last [i] != cars [i].near_main_status) {
				car_near_main_status_last [i] = cars [i].near_main_status;
				if (car_near_main_status_last [i]) {
					if (cars [i].engine_force_mult > 0f) {
						if (CarEngineSourse [i].isActiveAndEnabled)
							CarEngineSourse [i].Play ();
					} else {
						if (CarBrakeSourse [i].isActiveAndEnabled)
							CarBrakeSourse [i].Play ();
					}
				} else {
					CarEngineSourse [i].Stop ();
					CarBrakeSourse [i].Stop ();
				}
			}

			if (cars [i].near_main_status) {
				// Reads the volume ramped in the previous frame, because the ramp below runs after
				// this check. Play state therefore lags one frame behind the volume.
				if (car_engine_volume_last [i] != CarEngineSourse [i].volume) {
					car_engine_volume_last [i] = CarEngineSourse [i].volume;
					if (car_engine_volume_last [i] > 0f) {
						if (CarEngineSourse [i].isActiveAndEnabled && !CarEngineSourse [i].isPlaying)
							CarEngineSourse [i].Play ();
					} else {
						if (CarEngineSourse [i].isPlaying)
							CarEngineSourse [i].Stop ();
					}
				}
				if (car_brake_volume_last [i] != CarBrakeSourse [i].volume) {
					car_brake_volume_last [i] = CarBrakeSourse [i].volume;
					if (car_brake_volume_last [i] > 0f) {
						if (CarBrakeSourse [i].isActiveAndEnabled && !CarBrakeSourse [i].isPlaying)
							CarBrakeSourse [i].Play ();
					} else {
						if (CarBrakeSourse [i].isPlaying)
							CarBrakeSourse [i].Stop ();
					}
				}
				// Same opposing ramps as for dummy trains, but without power_mult.
				CarEngineSourse [i].volume += cars [i].engine_force_mult > 0f ? Time.deltaTime : -Time.deltaTime;
				CarBrakeSourse [i].volume -= cars [i].engine_force_mult > 0f ? Time.deltaTime : -Time.deltaTime;
				if (cars [i].speed < 10f) {
					CarBrakeSourse [i].volume *= cars [i].speed * 0.1f;
				}
				if (cars [i].crash_brake_force > 0) {
					CarEngineSourse [i].volume -= 2f * Time.deltaTime;
					CarBrakeSourse [i].volume -= 2f * Time.deltaTime;
				}
			}
		}

	}
}
