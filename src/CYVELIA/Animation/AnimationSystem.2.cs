/*
 * Defines two asset types for an animation system: SvAnimation holds playback settings and an
 * ordered array of steps, and SvAnimationKeyFrame stores local pose data for a set of transforms
 * in parallel arrays. All keyframe arrays share one slot index, so slot k of every array describes
 * the same transform. Init must size the arrays before WriteFromData or WriteFromTransform fills a
 * slot.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System.Runtime.CompilerServices;

namespace CYVELIA.Animation
{
    /// <summary>
    /// The create-menu entry makes assets that start with the "Animation-Animation-" file name
    /// prefix.
    /// </summary>
    [CreateAssetMenu(fileName = "Animation-Animation-" , menuName = "SVAnimation/Animation")]
    public class SvAnimation : ScriptableObject
    {
        public bool isLooping;
        public int loopingStepIndex;
        public float speed = 1;
        /// <summary>
        /// The default is a single step with zero delay, a half-second duration, overshoot 1 and
        /// period 0.3, so a newly created asset already has one step to play.
        /// </summary>
        public SvAnimationStep[] steps = new SvAnimationStep[]
        {
            new SvAnimationStep()
            {
                delay = 0.0f ,
                duration = 0.5f ,
                overshoot = 1 ,
                period = 0.3f
            }
        };
    }

    [CreateAssetMenu(fileName = "Animation-KeyFrame-", menuName = "SVAnimation/Keyframe")]
    public class SvAnimationKeyFrame : ScriptableObject
    {
        /// <summary>
        /// When true, the stored values are offsets from an earlier pose rather than absolute local
        /// values; AnimationTools subtracts a base pose before saving such keyframes.
        /// </summary>
        public bool isTranslation;

        /// <summary>
        /// Maps each slot to the index of a transform in the rig's transform array, so a keyframe
        /// can cover only a subset of transforms in any order.
        /// </summary>
        public int[] transformIndexes;

        /// <summary>
        /// The has* flags mark which of position, rotation and scale in a slot hold meaningful
        /// data; the value arrays are still filled for unflagged slots.
        /// </summary>
        public bool[] hasPositions;
        public Vector3[] positions;

        public bool[] hasRotations;
        public Quaternion[] rotations;

        public bool[] hasScales;
        public Vector3[] scales;

        /// <summary>
        /// Reallocates every array at the given length, discarding any data already stored.
        /// </summary>
        public void Init(int transformCount)
        {
            transformIndexes = new int[transformCount];
            hasPositions = new bool[transformCount];
            positions = new Vector3[transformCount];
            hasRotations = new bool[transformCount];
            rotations = new Quaternion[transformCount];
            hasScales = new bool[transformCount];
            scales = new Vector3[transformCount];
        }

        /// <summary>
        /// Writes all components of one slot. It also sets the keyframe-wide isTranslation flag, so
        /// the value from the last call wins.
        /// </summary>
        public void WriteFromData(int index, int transformIndex , bool hasPosition , Vector3 position , bool hasRotation , Quaternion rotation , bool hasScale , Vector3 scale, bool isTranslation)
        {
            transformIndexes[index] = transformIndex;
            hasPositions[index] = hasPosition;
            positions[index] = position;
            hasRotations[index] = hasRotation;
            rotations[index] = rotation;
            hasScales[index] = hasScale;
            scales[index] = scale;
            this.isTranslation = isTranslation;
        }

        /// <summary>
        /// Copies the transform's current local position, rotation and scale and flags all three as
        /// present. Unlike WriteFromData, it leaves isTranslation unchanged.
        /// </summary>
        public void WriteFromTransform(int index, int transformIndex , Transform transform)
        {
            transformIndexes[index] = transformIndex;
            hasPositions[index] = true;
            positions[index] = transform.localPosition;
            hasRotations[index] = true;
            rotations[index] = transform.localRotation;
            hasScales[index] = true;
            scales[index] = transform.localScale;
        }
    }
}
