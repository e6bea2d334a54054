// Stand-in for DragonBones (Unity skeletal-animation runtime): no drawing; clips are names and lengths from UnityDragonBonesData.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DragonBones
{
    // The bone data of one figure: its name and its clips (a clip lasts frameCount / frameRate seconds).
    [Serializable]
    public class UnityDragonBonesData
    {
        public string dataName;
        public int frameRate = 24;
        public AnimationClipInfo[] animations;
    }

    [Serializable]
    public class AnimationClipInfo
    {
        public string name;
        public int frameCount;
    }

    public enum SortingMode { SortByZ, SortByOrder }

    public class UnityFactory
    {
        public static readonly UnityFactory factory = new UnityFactory();
        readonly Dictionary<string, UnityDragonBonesData> datas = new Dictionary<string, UnityDragonBonesData>();

        /// <summary>
        /// Nothing is parsed here: the data is only filed under its dataName, replacing any earlier
        /// entry with that name, and the UGUI and scale arguments are ignored.
        /// </summary>
        public void LoadData(UnityDragonBonesData data, bool isUGUI = false, float armatureScale = 0.01f, float texScale = 1.0f)
        {
            datas[data.dataName] = data;
        }

        /// <summary>
        /// Only armatureName, as the name of a new object, and dragonBonesName are used; the skin,
        /// atlas and UGUI arguments are ignored.
        /// </summary>
        public UnityArmatureComponent BuildArmatureComponent(string armatureName, string dragonBonesName = "", string skinName = "",
            string textureAtlasName = "", GameObject gameObject = null, bool isUGUI = false)
        {
            if (gameObject == null) gameObject = new GameObject(armatureName);
            var component = gameObject.GetComponent<UnityArmatureComponent>();
            if (component == null) component = gameObject.AddComponent<UnityArmatureComponent>();
            UnityDragonBonesData data;
            if (!datas.TryGetValue(dragonBonesName ?? "", out data)) Debug.Log("DragonBones: no data loaded named " + dragonBonesName);
            component.unityData = data;
            component.ResetArmature();
            return component;
        }
    }

    public class UnityArmatureComponent : MonoBehaviour
    {
        public UnityDragonBonesData unityData;
        public SortingMode sortingMode;
        public int sortingOrder;
        Armature _armature;

        // Built from unityData on first use (views set unityData; prefabs get no Awake).
        public Armature armature { get { return _armature ?? (_armature = new Armature(unityData)); } }
        public Animation animation { get { return armature.animation; } }

        internal void ResetArmature() { _armature = null; }

        public void Dispose(bool disposeProxy = true)
        {
            _armature = null;
            if (disposeProxy) Destroy(gameObject);
        }
    }

    public class Armature
    {
        public bool flipX;
        public readonly ArmatureData armatureData = new ArmatureData();
        public readonly Animation animation = new Animation();

        internal Armature(UnityDragonBonesData data)
        {
            if (data == null) return;
            armatureData.frameRate = (uint)data.frameRate;
            foreach (var clip in data.animations ?? new AnimationClipInfo[0])
                animation.animations[clip.name] = new AnimationData
                {
                    name = clip.name, frameCount = (uint)clip.frameCount,
                    duration = data.frameRate > 0 ? (float)clip.frameCount / data.frameRate : 0f
                };
        }
    }

    public class ArmatureData
    {
        public uint frameRate = 24;
    }

    public class AnimationData
    {
        public string name;
        public uint frameCount;
        public float duration;
    }

    public class Animation
    {
        public readonly Dictionary<string, AnimationData> animations = new Dictionary<string, AnimationData>();
        float endTime = float.NegativeInfinity;

        // Plays while the clip's duration x playTimes of game time has not passed; 0 or -1 loops for ever.
        public bool isPlaying { get { return Time.time < endTime; } }

        public void Play(string animationName = null, int playTimes = -1)
        {
            AnimationData data;
            if (animationName == null || !animations.TryGetValue(animationName, out data))
            {
                Debug.Log("DragonBones: no animation named " + animationName);
                endTime = Time.time;
                return;
            }
            endTime = playTimes <= 0 ? float.PositiveInfinity : Time.time + data.duration * playTimes;
        }

        public void Stop(string animationName = null)
        {
            // The name is ignored and every clip stops, while DragonBones stops only the named
            // animation when one is given.
            endTime = float.NegativeInfinity;
        }
    }
}
