/*
 * Loads audio clips from the shared audio store by unique identifier, using Svelto.Tasks
 * coroutines, and hands each result to a caller's callback. A load call starts a fresh task
 * routine on the coroutine scheduler. That routine runs a serial collection holding one loader per
 * uid, so clips load one after another in list order. Each loader runs a parallel pair of tasks:
 * one drives the WWW request, the other polls it, builds the clip and passes (uid, path, clip) to
 * the callback, with a null clip on failure.
 */
using TelneMex.Models.Audio;
using Svelto.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TelneMex.Audio
{
    public class CommonAudioManager
    {
        /// <summary>
        /// Per-uid loader whose enumerator is a task collection; the WWW request is created in the
        /// constructor, before any task runs.
        /// </summary>
        class AudioClipLoader : IEnumerable
        {
            private WWW _www;
            private string _uid;
            private string _audioFilePath;
            private UnityAction<string, string, AudioClip> _callback;

            public AudioClipLoader(string uid, UnityAction<string, string, AudioClip> callback)
            {
                var description = GlobalAudioManager.Instance.GetByUniqueIdentifier(uid);
                if (description != null)
                {
                    _audioFilePath = GlobalAudioManager.GetAudioFilePath(description.Name);
                }

                _www = new WWW("file:///" + _audioFilePath);
                _uid = uid;
                _callback = callback;
            }

            public IEnumerator GetEnumerator()
            {
                var collector = new ParallelTaskCollection();

                // The two tasks run side by side: the WWW enumerator advances the request while
                // Progress only polls isDone.
                collector.Add(new WWWEnumerator(_www));
                collector.Add(Progress(_www, _uid, _audioFilePath, _callback));

                return collector;
            }

            private IEnumerator Progress(WWW www, string uid, string audioFilePath, UnityAction<string, string, AudioClip> callback)
            {
                while (!www.isDone)
                    yield return null;

                // On a request error the callback runs on the coroutine scheduler with a null
                // clip, then Break.It signals the runner to stop before the clip steps below.
                if (!String.IsNullOrEmpty(www.error))
                {
                    yield return CallInMainThread(uid, audioFilePath, null, callback).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);

                    yield return Break.It;
                }

                var audioClip = www.GetAudioClip(false, false);
                audioClip.LoadAudioData();
                audioClip.name = System.IO.Path.GetFileNameWithoutExtension(audioFilePath);

                // The loop waits through both Loading and Unloaded and ends only at Loaded or
                // Failed; Failed is passed on as a null clip.
                while (audioClip.loadState == AudioDataLoadState.Loading || audioClip.loadState == AudioDataLoadState.Unloaded)
                    yield return null;

                if (audioClip.loadState == AudioDataLoadState.Failed)
                    audioClip = null;

                yield return CallInMainThread(uid, audioFilePath, audioClip, callback).ThreadSafeRunOnSchedule(StandardSchedulers.coroutineScheduler);
            }

            /// <summary>
            /// Wraps the callback in a one-step enumerator so ThreadSafeRunOnSchedule can run it on
            /// the coroutine scheduler.
            /// </summary>
            private IEnumerator CallInMainThread(string uid, string audioFilePath, AudioClip audioClip, UnityAction<string, string, AudioClip> callback)
            {
                callback(uid, audioFilePath, audioClip);

                yield return null;
            }            
        }

        private static CommonAudioManager _instance;
        
        private CommonAudioManager()
        {
        }

        public static CommonAudioManager Instance { get { return _instance ?? (_instance = new CommonAudioManager()); } }

        /// <summary>
        /// Each clip, callback included, finishes before the next uid starts; an empty list gives
        /// an empty collection and no callbacks.
        /// </summary>
        private IEnumerator RunTasks(IList<string> uidList, UnityAction<string, string, AudioClip> callback)
        {
            var collector = new SerialTaskCollection();

            foreach (string uid in uidList)
            {
                collector.Add(new AudioClipLoader(uid, callback).GetEnumerator());
            }

            return collector;
        }

        public AudioFileDescription GetAudioByUniqueIdentifier(string uid)
        {
            return GlobalAudioManager.Instance.GetByUniqueIdentifier(uid);
        }

        public void LoadAudioClips(IList<string> uidList, UnityAction<string, string, AudioClip> callback)
        {
            // Each batch gets its own routine on the coroutine scheduler, so a new batch does not
            // stop one that is still running.
            TaskRunner.Instance.AllocateNewTaskRoutine().SetScheduler(StandardSchedulers.coroutineScheduler)
                .SetEnumerator(RunTasks(uidList, callback)).Start();
        }

        public void LoadAudioClip(string uid, UnityAction<string, string, AudioClip> callback)
        {
            var uidList = new List<string>();
            uidList.Add(uid);
            LoadAudioClips(uidList, callback);
        }

        public void LoadAudioClips(AudioLibrary library, UnityAction<string, string, AudioClip> callback)
        {
            var uidList = new List<string>();

            foreach (var description in library)
            {
                uidList.Add(description.UniqueIdentifier);
            }

            LoadAudioClips(uidList, callback);
        }
    }
}
