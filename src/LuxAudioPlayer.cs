/*
 * Plays sounds that are loaded from the Resources Sounds folder and looked up by clip name.
 * One-shot effects use one source, a single shared loop uses another, and extra named loops run on
 * child objects keyed by a postfix. A delayed loop is held in the delayedLoop fields and counted
 * down in Update, which then calls PlayLoopSound with zero delay. StopLoopSound with no postfix
 * stops the shared loop and cancels any pending delayed loop, and with a postfix it destroys that
 * child. Awake fills the clip table, and every lookup depends on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class LuxAudioPlayer : MonoBehaviour
{

    public static LuxAudioPlayer Instance;

    public AudioSource oneShotSoundsSource;
    public AudioSource loopSoundSource;

    public AudioSource[] sources;

    private float delayedLoopPlay = 0;
    private AudioClip delayedLoopClip;
    private string delayedLoopPostfix;

    private AudioClip delayedClip;

    private bool canStop;

    /// <summary>
    /// Keyed by clip name: a clip passed in plays only if a loaded clip has the same name, and the
    /// loaded clip is the one that plays.
    /// </summary>
    private Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Child loop objects keyed by postfix; SortedList.Add throws if that postfix is already
    /// present.
    /// </summary>
    private SortedList<string, GameObject> loopObjectsList = new SortedList<string, GameObject>();

    void Awake()
    {
        Instance = this;
        GetAllSounds();
    }

    void Start()
    {

    }

    void Update()
    {
        // canStop marks a pending delayed loop, and StopDelayedSound clears it, which halts this
        // countdown.
        if (delayedLoopPlay > 0 && canStop)
        {
            delayedLoopPlay -= Time.deltaTime;
            if (delayedLoopPlay <= 0)
            {
                delayedLoopPlay = 0;
                PlayLoopSound(delayedLoopClip, 0, delayedLoopPostfix);
            }
        }
    }

    void GetAllSounds()
    {
        UnityEngine.Object[] audioClips = Resources.LoadAll("Sounds");

        if (audioClips.Length > 0)
        {
            // The foreach casts every loaded asset to AudioClip, and Dictionary.Add throws on a
            // repeated name, so assets in the folder must be clips with unique names.
            foreach (AudioClip tempClip in audioClips)
            {
                sounds.Add(tempClip.name, tempClip);
            }
        }
        else
        {
            Debug.LogWarning("Can't find sounds in dir _assets/Resources/Sounds_!");
        }
    }

    public void PlaySound(AudioClip clip)
    {
        if (clip)
        {
            if (sounds.ContainsKey(clip.name))
            {
                oneShotSoundsSource.PlayOneShot(sounds[clip.name]);
            }
            else
            {
                Debug.LogWarning("Can't find audioclip with name : " + clip.name);
            }
        }
        else
        {
            Debug.LogWarning("Audioclip not attached to script");
        }
    }
    /// <summary>
    /// An empty postfix uses the shared loop source and does nothing if it is already playing; any
    /// other postfix creates a separate looping child object; a nonzero delay only schedules the
    /// clip with its postfix.
    /// </summary>
    public void PlayLoopSound(AudioClip clip, float delay = 0, string postfix = "")
    {
        if (clip)
        {
            if (sounds.ContainsKey(clip.name))
            {
                if (delay == 0)
                {
                    if (postfix == string.Empty)
                    {
                        if (!loopSoundSource.isPlaying)
                        {
                            loopSoundSource.clip = sounds[clip.name];
                            loopSoundSource.loop = true;
                            loopSoundSource.Play();
                        }
                    }
                    else
                    {
                        CreateLoopObject(clip, postfix);
                    }
                }
                else
                {
                    // Only one delayed loop is held at a time, so a second delayed call replaces
                    // the pending one. When the timer runs out, the clip plays with the stored
                    // postfix.
                    delayedLoopPlay = delay;
                    delayedLoopClip = clip;
                    delayedLoopPostfix = postfix;
                    canStop = true;
                }
            }
            else
            {
                Debug.LogWarning("Can't find audioclip with name : " + clip.name);
            }
        }
        else
        {
            Debug.LogWarning("Audioclip not attached to script");
        }
    }

    void CreateLoopObject(AudioClip clip, string postfix)
    {
        // The child is parented to this player, so it goes when the player is destroyed.
        GameObject temp = new GameObject();
        temp.transform.parent = transform;
        temp.AddComponent<AudioSource>();
        temp.name = "LoopSoundObject_" + postfix;
        temp.GetComponent<AudioSource>().clip = sounds[clip.name];
        temp.GetComponent<AudioSource>().loop = true;
        temp.GetComponent<AudioSource>().Play();

        loopObjectsList.Add(postfix, temp);

    }

    public void StopLoopSound(string postfix = "")
    {
        // Stopping the shared loop also cancels a pending delayed loop, even one that was
        // scheduled with a postfix.
        if (postfix == string.Empty)
        {
            loopSoundSource.Stop();
            loopSoundSource.loop = false;
            loopSoundSource.clip = null;
            StopDelayedSound();
        }
        else
        {
            if (loopObjectsList.ContainsKey(postfix))
            {
                // A postfix that is not in the list is ignored.
                Destroy(loopObjectsList[postfix].gameObject);
                loopObjectsList.Remove(postfix);
            }
        }
    }

    void StopDelayedSound()
    {
        if (canStop)
        {
            canStop = false;
            delayedLoopPlay = 0;
            delayedLoopClip = null;
        }
    }

    public void MuteSounds(bool flag)
    {
        // Only the sources in this array are muted; CreateLoopObject does not add its child
        // sources to it.
        foreach (AudioSource source in sources)
        {
            source.mute = flag;
        }
    }

    public void SetLoopPitch(float value)
    {
        // Pitch is set only on the shared loop, while the volume setter below also reaches each
        // child loop.
        loopSoundSource.pitch = value;
    }
    public void SetLoopVolume(float value)
    {
        loopSoundSource.volume = value;
        if (loopObjectsList.Count > 0)
        {
            foreach (GameObject item in loopObjectsList.Values)
            {
                item.GetComponent<AudioSource>().volume = value;
            }
        }
    }
}
