/*
 * Records poses of a rig's transforms at runtime and saves them as SvAnimationKeyFrame JSON files;
 * in testing mode it also maps keys to playback calls on the AnimationSystem. Awake gets the
 * transform list from the AnimationSystem and snapshots each transform's local position, rotation
 * and scale. Pressing T saves a full T-pose that also becomes the reference. Pressing S saves only
 * the transforms that differ from the reference, or from the last snapshot when the reference is a
 * translation keyframe, optionally storing them as deltas. Each S save refreshes the snapshot, so
 * the next comparison starts from that pose.
 */
using UnityEngine;
using DG.Tweening;
using System.Runtime.CompilerServices;

namespace CYVELIA.Animation
{
    public class AnimationTools : MonoBehaviour
    {
        public AnimationSystem animationSystem;
        /// <summary>
        /// Fallback base pose: it is used whenever the reference keyframe has no slot for a
        /// transform, and SaveNewKeyFrame does nothing while it is null.
        /// </summary>
        public SvAnimationKeyFrame tPoseKeyFrame;
        public SvAnimationKeyFrame referenceKeyFrame;
        public SvAnimationKeyFrame lastKeyFrame;
        /// <summary>
        /// When set, each saved keyframe becomes the reference for the next save, so successive
        /// saves record only what changed since the previous one.
        /// </summary>
        public bool changeReferenceKeyFrameOnSave = false;
        public bool saveKeyFrameAsTranslation = false;
        public bool saveKeyFrameWithDate = false;
        public string keyFrameSuffix;
        public int keyFrameNameCount;
        public string keyFramesFolder = "Assets/Animations/Keyframes/";
        /// <summary>
        /// When set, every transform is saved with all three components, regardless of differences.
        /// </summary>
        public bool ignoreReferenceKeyFrame = false;
        public bool replaceTransformsByRectTransforms = false;

        /// <summary>
        /// Snapshot arrays are indexed like motionTransforms. They hold each transform's pose at
        /// Awake or at the last S save, and they serve as the base for translation references.
        /// </summary>
        private Transform[] motionTransforms;
        private Vector3[] lastPositions;
        private Quaternion[] lastRotations;
        private Vector3[] lastScales;

        [Header("TESTING")]
        public SvAnimationKeyFrame testKeyFrame;
        public SvAnimation testAnimation;
        public SvAnimation testAnimation2;
        public bool isTesting;
        public KeyCode test1; 
        public KeyCode test2;
        public KeyCode testKf;
        public KeyCode resume;
        public KeyCode pause;
        public KeyCode stop;
        public bool completeOnStop;
        public bool isTestMirrored;
        public bool isTestUsingAltIndex;

        #region UnityMethods

        private void Awake()
        {
            // Assumes animationSystem is assigned in the inspector before Awake; the snapshot
            // arrays are sized from whatever transform array it returns.
            PrepareTransformArray();
        }

        void Update()
        {
            if(isTesting)
            {
                if (Input.GetKeyDown(testKf))            
                    animationSystem.PlayKeyFrame(testKeyFrame , isTestMirrored , isTestUsingAltIndex);
            
                if (Input.GetKeyDown(test1))            
                    animationSystem.PlayAnimation(testAnimation , isMirrored : isTestMirrored , isUsingAltIndexes : isTestUsingAltIndex);
            
                if (Input.GetKeyDown(test2))            
                    animationSystem.PlayAnimation(testAnimation2 , isMirrored : isTestMirrored , isUsingAltIndexes : isTestUsingAltIndex);

                if (Input.GetKeyDown(pause))
                    animationSystem.PauseAnimations();

                if (Input.GetKeyDown(resume))
                    animationSystem.ResumeAnimations();

                if (Input.GetKeyDown(stop))
                    animationSystem.StopAnimations(completeOnStop);
            }

            // The T and S save keys are checked whether or not isTesting is on.
            if (Input.GetKeyDown(KeyCode.T))
                SaveTPoseKeyFrame();

            if (Input.GetKeyDown(KeyCode.S))
                SaveNewKeyFrame();
        }
            
        #endregion

        #region SaveSystem

        private void PrepareTransformArray()
        {
            // The array is passed by ref so the AnimationSystem can fill or replace it; all three
            // snapshot arrays are then sized from its resulting length.
            animationSystem.PrepareTransformArray(ref motionTransforms);

            lastPositions = new Vector3[motionTransforms.Length];
            lastRotations = new Quaternion[motionTransforms.Length];
            lastScales = new Vector3[motionTransforms.Length];

            RefreshLastMotionTransformsData();
        }

        private void RefreshLastMotionTransformsData()
        {
            for (int i = 0; i < motionTransforms.Length; i++)
            {
                lastPositions[i] = motionTransforms[i].localPosition;
                lastRotations[i] = motionTransforms[i].localRotation;
                lastScales[i] = motionTransforms[i].localScale;
            }
        }

        /// <summary>
        /// Builds a keyframe in two passes. The first pass decides which transforms and components
        /// differ from the base pose. The second pass copies the current values, optionally turning
        /// them into deltas. The keyframe is then written to disk.
        /// </summary>
        private void SaveNewKeyFrame()
        {
            if (tPoseKeyFrame == null)
                return;

            if (referenceKeyFrame == null)
                referenceKeyFrame = tPoseKeyFrame;

            // Each row k lists one transform to save: column 0 is its index in motionTransforms,
            // and columns 1 to 3 are 1 when position, rotation or scale is to be stored. Rows are
            // packed from 0, and tempIndex counts how many rows are used. If only transforms 2 and
            // 4 differ, rows 0 and 1 hold 2 and 4, and the keyframe gets two slots.
            int[,] indexesToSave = new int[motionTransforms.Length, 4];
            int tempIndex = 0;
            for (int i = 0; i < motionTransforms.Length; i++)
            {
                int index = i;
                int keyFrameTransformIndex = i;

                var motionTransform = motionTransforms[index];

                bool shouldSave = false;
                var selectedKeyFrame = referenceKeyFrame;

                bool isTransformPresentInReference = false;

                // Finds the slot in the reference keyframe that stores this transform. If the
                // transform is not there, the T-pose is used at slot i, since SaveTPoseKeyFrame
                // writes transform i into slot i.
                for (int j = 0; j < selectedKeyFrame.transformIndexes.Length; j++)
                {
                    if(selectedKeyFrame.transformIndexes[j] == index)
                    {
                        keyFrameTransformIndex = j;
                        isTransformPresentInReference = true;
                        break;
                    }
                }

                if(!isTransformPresentInReference)
                    selectedKeyFrame = tPoseKeyFrame;

                // A translation base stores offsets rather than poses, so the comparison is
                // against the snapshot of the previous save instead of the keyframe's own values.
                if (selectedKeyFrame.isTranslation)
                {
                    if(lastPositions[index] != motionTransform.localPosition || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 1] = 1;
                        shouldSave = true;
                    }

                    if (lastRotations[index] != motionTransform.localRotation || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 2] = 1;
                        shouldSave = true;
                    }

                    if (lastScales[index] != motionTransform.localScale || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 3] = 1;
                        shouldSave = true;
                    }
                }
                else
                {
                    // Exact comparisons: Vector3 and Quaternion equality in Unity tolerate tiny
                    // floating-point differences, so only real changes set a flag.
                    if (selectedKeyFrame.positions[keyFrameTransformIndex] != motionTransform.localPosition || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 1] = 1;
                        shouldSave = true;
                    }

                    if (selectedKeyFrame.rotations[keyFrameTransformIndex] != motionTransform.localRotation || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 2] = 1;
                        shouldSave = true;
                    }

                    if (selectedKeyFrame.scales[keyFrameTransformIndex] != motionTransform.localScale || ignoreReferenceKeyFrame)
                    {
                        indexesToSave[tempIndex, 3] = 1;
                        shouldSave = true;
                    }
                }

                if (shouldSave)
                {
                    indexesToSave[tempIndex, 0] = i;
                    tempIndex++;
                }
            }

            lastKeyFrame = ScriptableObject.CreateInstance<SvAnimationKeyFrame>();

            string pattern = "yyMMddHHmmss";
            // For example, an object "Hero" with suffix "Walk" and count 3 gives
            // "Animation-KeyFrame-Hero-Walk-3". With saveKeyFrameWithDate, a 12-digit
            // year-to-second stamp is appended after another dash.
            string fileName = "Animation-KeyFrame-" + gameObject.name + '-' + keyFrameSuffix + '-' + keyFrameNameCount + (saveKeyFrameWithDate ? '-' + System.DateTime.Now.ToString(pattern) : "");

            // The counter increments after the name is built, so the next save in the same session
            // gets a different name.
            keyFrameNameCount++;

            lastKeyFrame.name = fileName;

            lastKeyFrame.Init(tempIndex);

            for (int i = 0; i < tempIndex; i++)
            {
                int index = indexesToSave[i, 0];
                Transform transform = motionTransforms[index];
                Vector3 position = transform.localPosition;
                Quaternion rotation = transform.localRotation;
                Vector3 scale = transform.localScale;

                // Turns the current pose into a delta from the same base the first pass compared
                // against. For example, a position of (1,2,0) over a base of (1,0,0) becomes
                // (0,2,0). Rotation becomes current times the inverse of the base, and scale is a
                // difference, so an unchanged scale stores zero.
                if (saveKeyFrameAsTranslation)
                {
                    var selectedKeyFrame = referenceKeyFrame;

                    int keyFrameTransformIndex = index;

                    bool isTransformPresentInReference = false;

                    for (int j = 0; j < selectedKeyFrame.transformIndexes.Length; j++)
                    {
                        if (selectedKeyFrame.transformIndexes[j] == index)
                        {
                            keyFrameTransformIndex = j;
                            isTransformPresentInReference = true;
                            break;
                        }
                    }

                    if (!isTransformPresentInReference)
                        selectedKeyFrame = tPoseKeyFrame;

                    if (selectedKeyFrame.isTranslation)
                    {
                        position -= lastPositions[index];
                        rotation *= Quaternion.Inverse(lastRotations[index]);
                        scale -= lastScales[index];
                    }
                    else
                    {
                        position -= selectedKeyFrame.positions[keyFrameTransformIndex];
                        rotation *= Quaternion.Inverse(selectedKeyFrame.rotations[keyFrameTransformIndex]);
                        scale -= selectedKeyFrame.scales[keyFrameTransformIndex];
                    }


                }

                // Non-zero flag columns become true. Values are written even for unflagged
                // components; only the flag marks them as unused.
                lastKeyFrame.WriteFromData(i, index, 
                    indexesToSave[i, 1] == 0 ? false : true , position , 
                    indexesToSave[i, 2] == 0 ? false : true , rotation , 
                    indexesToSave[i, 3] == 0 ? false : true , scale , saveKeyFrameAsTranslation);
            }
            
            SaveKeyframeToFile(lastKeyFrame);

            // The reference switches only after the file is written, so the save just made was
            // computed against the previous reference.
            if (changeReferenceKeyFrameOnSave)
                referenceKeyFrame = lastKeyFrame;

            // The refresh must come last: the translation comparisons and deltas above need the
            // snapshot from the previous save, not the current pose.
            RefreshLastMotionTransformsData();
        }

        /// <summary>
        /// Captures every transform with all components flagged, using slot i for transform i. The
        /// lookups in SaveNewKeyFrame rely on that identity mapping. The result replaces both the
        /// reference and the T-pose and is saved as an absolute keyframe.
        /// </summary>
        private void SaveTPoseKeyFrame()
        {
            var transformCount = motionTransforms.Length;

            referenceKeyFrame = ScriptableObject.CreateInstance<SvAnimationKeyFrame>();
            referenceKeyFrame.name = "Animation-KeyFrame-" + gameObject.name + "-TPose";
            referenceKeyFrame.Init(transformCount);

            for (int i = 0; i < transformCount; i++)
            {
                referenceKeyFrame.WriteFromTransform(i, i, motionTransforms[i]);
            }

            SaveKeyframeToFile(referenceKeyFrame);

            tPoseKeyFrame = referenceKeyFrame;
        }

        /// <summary>
        /// Writes the keyframe as JSON to keyFramesFolder/keyFrame.name.json, creating the folder if
        /// needed.
        /// </summary>
        private void SaveKeyframeToFile(SvAnimationKeyFrame keyFrame)
        {
            System.IO.Directory.CreateDirectory(keyFramesFolder);
            // The path is keyFramesFolder combined with the asset name plus ".json". An existing
            // file with the same name is overwritten, and the JSON is pretty-printed.
            System.IO.File.WriteAllText(System.IO.Path.Combine(keyFramesFolder, keyFrame.name + ".json"), JsonUtility.ToJson(keyFrame, true));
        }

        #endregion
    }
}
