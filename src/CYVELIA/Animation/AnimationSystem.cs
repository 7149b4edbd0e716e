/*
 * Plays keyframe animations on a flat list of transforms. Awake collects every transform under the
 * motion roots plus the preset transforms and allocates five animation slots. PlayAnimation puts
 * an animation into a free slot and sets a start time for each step. Each frame, Update first lets
 * every playing slot add this frame's eased change into per-transform accumulators, then applies
 * and clears them, so several animations on one transform add up. Keyframes give either relative
 * changes or absolute targets; mirroring flips the sign of x position and of y and z rotation, and
 * an optional index table remaps which transforms are moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CYVELIA.Easings;

namespace CYVELIA.Animation {
    /// <summary>
    /// The clock and delta time come from Game.instance.time. With only five slots, at most five
    /// animations play at once; a PlayAnimation call with no free slot does nothing.
    /// </summary>
    public class AnimationSystem : MonoBehaviour {

        [Header("Transforms")]
        public Transform[] motionRoots;
        /// <summary>
        /// Appended after all root descendants, so their indexes come after them.
        /// </summary>
        public Transform[] presetMotionTransforms;
        /// <summary>
        /// Filled once in Awake; every keyframe index, after any remap, has to fall inside it.
        /// </summary>
        private Transform[] motionTransforms;

        /// <summary>
        /// Per-transform sums of all changes made this frame by all playing animations, applied and
        /// reset in UpdateMotionTransforms. The flags let it skip transforms nothing touched.
        /// </summary>
        private bool[] hasAccDiffPositions;
        private Vector3[] accDiffPositions;
        private bool[] hasAccDiffRotations;
        /// <summary>
        /// Combined by multiplication, so the empty value is Quaternion.identity rather than zero.
        /// </summary>
        private Quaternion[] accDiffRotations;
        private bool[] hasAccDiffScales;
        private Vector3[] accDiffScales;

        [Header("Uses only for alternative index tables")]
        public int[] transformIndexesBase;
        public int[] transformIndexesAlt;
        /// <summary>
        /// Consulted only when a play call passes isUsingAltIndexes; indexes without an entry are
        /// used as they are.
        /// </summary>
        private Dictionary<int, int> transformIndexesAltDict;

        /// <summary>
        /// RuntimeAnimation is a struct, so methods copy a slot into a local, change it and write
        /// it back; changes made only to the copy are lost.
        /// </summary>
        private RuntimeAnimation[] runtimeAnimations = new RuntimeAnimation[5];

        /// <summary>
        /// Global playback rate. A step's real time is its delay or duration times 1/speed times
        /// 1/animation.speed; speed 2 with animation speed 0.5 gives a factor of 1. Values of zero
        /// or less make PlayAnimation do nothing.
        /// </summary>
        public float speed = 1;

        private void Awake() {
            // The transform list has to exist first because every array below is sized by its
            // length.
            PrepareTransformArray(ref motionTransforms);

            hasAccDiffPositions = new bool[motionTransforms.Length];
            accDiffPositions = new Vector3[motionTransforms.Length];

            hasAccDiffRotations = new bool[motionTransforms.Length];
            accDiffRotations = new Quaternion[motionTransforms.Length];
            // A default Quaternion is all zeros, not the identity, so the rotation accumulators
            // are set explicitly.
            for (int i = 0; i < accDiffRotations.Length; i++) {
                accDiffRotations[i] = Quaternion.identity;
            }

            hasAccDiffScales = new bool[motionTransforms.Length];
            accDiffScales = new Vector3[motionTransforms.Length];

            // The diff arrays are indexed by a keyframe's entry position, not by transform index.
            // The step arrays have 20 entries, one per animation step.
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                runtimeAnimations[i].diffPositions = new Vector3[motionTransforms.Length];
                runtimeAnimations[i].diffRotations = new Quaternion[motionTransforms.Length];
                for (int j = 0; j < runtimeAnimations[i].diffRotations.Length; j++) {
                    runtimeAnimations[i].diffRotations[j] = Quaternion.identity;
                }
                runtimeAnimations[i].diffScales = new Vector3[motionTransforms.Length];
                // Step status codes: 0 not started, 1 running, 2 finished or skipped.
                runtimeAnimations[i].stepStatus = new int[20];
                runtimeAnimations[i].stepStartTimes = new float[20];
            }

            transformIndexesAltDict = new Dictionary<int, int>();
            {
                int pairCount = Mathf.Min(transformIndexesBase.Length, transformIndexesAlt.Length);
                for (int i = 0; i < pairCount; i++) {
                    transformIndexesAltDict.Add(transformIndexesBase[i], transformIndexesAlt[i]);
                }
            }
        }

        /// <summary>
        /// Animations accumulate first so their changes reach the transforms in the same frame.
        /// </summary>
        private void Update() {
            UpdateAnimations();
            UpdateMotionTransforms();
        }

        /// <summary>
        /// Position and scale changes are added; the rotation change is multiplied on the left of
        /// the current local rotation, the same order in which UpdateAnimation computes rotation
        /// differences.
        /// </summary>
        private void UpdateMotionTransforms() {
            for (int i = 0; i < motionTransforms.Length; i++) {
                if (hasAccDiffPositions[i]) {
                    motionTransforms[i].localPosition += accDiffPositions[i];
                    accDiffPositions[i].x = 0;
                    accDiffPositions[i].y = 0;
                    accDiffPositions[i].z = 0;
                    hasAccDiffPositions[i] = false;
                }
                if (hasAccDiffRotations[i]) {
                    motionTransforms[i].localRotation = accDiffRotations[i] * motionTransforms[i].localRotation;
                    accDiffRotations[i] = Quaternion.identity;
                    hasAccDiffRotations[i] = false;
                }
                if (hasAccDiffScales[i]) {
                    motionTransforms[i].localScale += accDiffScales[i];
                    accDiffScales[i].x = 0;
                    accDiffScales[i].y = 0;
                    accDiffScales[i].z = 0;
                    hasAccDiffScales[i] = false;
                }
            }
        }

        /// <summary>
        /// isComplete snaps each stopped animation to its last step's keyframe. includeCallbacks
        /// matters only together with isComplete, and the callback runs before the snap. Looping
        /// animations are not restarted.
        /// </summary>
        public void StopAnimations(bool isComplete, bool includeCallbacks = false) {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isPlaying) {
                    runtimeAnimations[i].isPlaying = false;
                    if (isComplete) {
                        if (includeCallbacks) {
                            runtimeAnimation.callback?.Invoke();
                        }
                        PlayKeyFrame(runtimeAnimation.currentAnimation.steps[runtimeAnimation.currentAnimation.steps.Length - 1].keyFrame, runtimeAnimation.isMirrored, runtimeAnimation.isUsingAltIndexes);
                    }
                }
            }
        }

        /// <summary>
        /// Stops only the first slot that plays this animation with the same mirror flag; other
        /// slots playing it keep going. No callback is called.
        /// </summary>
        public void StopAnimation(SvAnimation animation, bool isComplete = false, bool isMirrored = false) {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isMirrored != isMirrored) {
                    continue;
                }
                if (runtimeAnimation.isPlaying && (runtimeAnimation.currentAnimation == animation)) {
                    runtimeAnimations[i].isPlaying = false;
                    if (isComplete) {
                        PlayKeyFrame(animation.steps[animation.steps.Length - 1].keyFrame, runtimeAnimation.isMirrored, runtimeAnimation.isUsingAltIndexes);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Steps continue where they stopped, since UpdateAnimation moved their start times forward
        /// for each paused frame.
        /// </summary>
        public void ResumeAnimations() {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isPlaying && runtimeAnimation.isPaused) {
                    runtimeAnimations[i].isPaused = false;
                }
            }
        }

        /// <summary>
        /// Resumes only the first paused slot playing this animation.
        /// </summary>
        public void ResumeAnimation(SvAnimation animation) {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isPlaying && runtimeAnimation.isPaused && runtimeAnimation.currentAnimation == animation) {
                    runtimeAnimations[i].isPaused = false;
                    break;
                }
            }
        }

        /// <summary>
        /// While paused, each frame UpdateAnimation pushes the start time of every unfinished step
        /// forward by the frame's delta time.
        /// </summary>
        public void PauseAnimations() {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isPlaying && !runtimeAnimation.isPaused) {
                    runtimeAnimations[i].isPaused = true;
                }
            }
        }

        /// <summary>
        /// Pauses only the first running slot playing this animation.
        /// </summary>
        public void PauseAnimation(SvAnimation animation) {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (runtimeAnimation.isPlaying && !runtimeAnimation.isPaused && runtimeAnimation.currentAnimation == animation) {
                    runtimeAnimations[i].isPaused = true;
                    break;
                }
            }
        }

        /// <summary>
        /// isFirstLoop false is used by the looping restart: steps before loopingStepIndex are
        /// marked finished, so later loops begin at that step. stopAnimations clears every slot
        /// first, so the new animation gets a free slot.
        /// </summary>
        public void PlayAnimation(SvAnimation animation, Action callback = null, bool stopAnimations = false, bool isMirrored = false, bool isUsingAltIndexes = false, bool isFirstLoop = true) {
            if (animation == null) {
                return;
            }
            if (stopAnimations) {
                StopAnimations(false, false);
            }
            // The stop above has already happened even when a speed check below returns early.
            if (speed <= 0) {
                return;
            }
            if (animation.speed <= 0) {
                return;
            }
            // Example: speed 1 and animation speed 2 give 0.5, so all delays and durations are
            // halved.
            float timeScale = 1 / speed * (1 / animation.speed);
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                RuntimeAnimation runtimeAnimation = runtimeAnimations[i];
                if (!runtimeAnimation.isPlaying) {
                    runtimeAnimation.isPlaying = true;
                    runtimeAnimation.isPaused = false;
                    runtimeAnimation.isMirrored = isMirrored;
                    runtimeAnimation.isUsingAltIndexes = isUsingAltIndexes;
                    // -1 means no step has begun, so starting the first step marks no earlier step
                    // finished.
                    runtimeAnimation.currentStepIndex = -1;
                    runtimeAnimation.currentAnimation = animation;
                    runtimeAnimation.callback = callback;
                    float time = Game.instance.time.GetTime();
                    // Steps run back to back: each one starts after its own delay, once the
                    // previous step's duration is over. With timeScale 1 at time 10, steps
                    // (delay 0.5, duration 1) and (delay 0, duration 2) start at 10.5 and 11.5.
                    for (int j = 0; j < runtimeAnimation.currentAnimation.steps.Length; j++) {
                        // Skipped steps get no start time; status 2 makes UpdateAnimation ignore
                        // them.
                        if (!isFirstLoop && j < runtimeAnimation.currentAnimation.loopingStepIndex) {
                            runtimeAnimation.stepStatus[j] = 2;
                        } else {
                            time += runtimeAnimation.currentAnimation.steps[j].delay * timeScale;
                            runtimeAnimation.stepStartTimes[j] = time;
                            time += runtimeAnimation.currentAnimation.steps[j].duration * timeScale;
                            runtimeAnimation.stepStatus[j] = 0;
                        }
                    }
                    runtimeAnimation.lastEasingProgression = 0;
                    // The local copy is written back; otherwise the slot would stay free.
                    runtimeAnimations[i] = runtimeAnimation;
                    break;
                }
            }
        }

        private void UpdateAnimations() {
            for (int i = 0; i < runtimeAnimations.Length; i++) {
                UpdateAnimation(i);
            }
        }

        /// <summary>
        /// Works on a copy of the slot and writes it back at the end, or before any callback so the
        /// callback and a looping restart see the slot as free. For each unfinished step whose
        /// start time has passed it takes the step's target once when the step begins, then each
        /// frame adds only the change in eased progress since the last frame to the accumulators.
        /// </summary>
        private void UpdateAnimation(int runtimeAnimationIndex) {
            RuntimeAnimation runtimeAnimation = runtimeAnimations[runtimeAnimationIndex];
            if (!runtimeAnimation.isPlaying) {
                return;
            }
            if (runtimeAnimation.currentAnimation == null) {
                return;
            }
            float time = Game.instance.time.GetTime();
            {
                for (int i = 0; i < runtimeAnimation.currentAnimation.steps.Length; i++) {
                    int stepStatus = runtimeAnimation.stepStatus[i];
                    if (stepStatus == 2) {
                        continue;
                    }
                    if (runtimeAnimation.isPaused) {
                        // Shifting the start keeps the time left before and within each step the
                        // same during a pause.
                        runtimeAnimation.stepStartTimes[i] += Game.instance.time.GetDeltaTime();
                        continue;
                    }
                    float stepStartTime = runtimeAnimation.stepStartTimes[i];
                    if (time <= stepStartTime) {
                        continue;
                    }
                    SvAnimationStep step = runtimeAnimation.currentAnimation.steps[i];
                    if (stepStatus == 0) {
                        // A step with no duration snaps straight to its keyframe through
                        // PlayKeyFrame, which also drops any change already accumulated for those
                        // channels this frame.
                        if (step.duration <= 0) {
                            PlayKeyFrame(step.keyFrame, runtimeAnimation.isMirrored, runtimeAnimation.isUsingAltIndexes);
                            runtimeAnimation.stepStatus[i] = 2;
                            // Steps run in order, so the last one ends the animation.
                            if (i >= runtimeAnimation.currentAnimation.steps.Length - 1) {
                                runtimeAnimation.isPlaying = false;
                                if (runtimeAnimation.currentAnimation.isLooping) {
                                    // Written back before the callback; the restarting
                                    // PlayAnimation then finds this slot, or an earlier free one,
                                    // free.
                                    runtimeAnimations[runtimeAnimationIndex] = runtimeAnimation;
                                    runtimeAnimation.callback?.Invoke();
                                    // On a looping animation the callback runs at the end of every
                                    // loop.
                                    PlayAnimation(runtimeAnimation.currentAnimation, runtimeAnimation.callback, false, runtimeAnimation.isMirrored, runtimeAnimation.isUsingAltIndexes, false);
                                    return;
                                } else if (runtimeAnimation.callback != null) {
                                    runtimeAnimations[runtimeAnimationIndex] = runtimeAnimation;
                                    runtimeAnimation.callback();
                                    return;
                                }
                            }
                            // A final step that neither loops nor has a callback falls through to
                            // the write-back at the end.
                            continue;
                        }
                        // A step begins only once time passes its start by more than one frame's
                        // delta. Example: start 10 and delta 0.016 mean it begins on the first
                        // frame after 10.016.
                        if (time <= stepStartTime + Game.instance.time.GetDeltaTime()) {
                            continue;
                        }
                        // Beginning a new step marks the previous one finished, so it adds no more
                        // changes even if its progress had not reached 1.
                        if (runtimeAnimation.currentStepIndex >= 0) {
                            runtimeAnimation.stepStatus[runtimeAnimation.currentStepIndex] = 2;
                        }
                        runtimeAnimation.currentStepIndex = i;
                        // With isTranslation the keyframe values are the change itself; otherwise
                        // they are targets, turned into the difference from the transform's local
                        // values at this moment. Example: target x 3 with current x 1 gives a
                        // change of 2.
                        for (int j = 0; j < step.keyFrame.transformIndexes.Length; j++) {
                            int transformIndex = step.keyFrame.transformIndexes[j];
                            if (runtimeAnimation.isUsingAltIndexes) {
                                if (transformIndexesAltDict.ContainsKey(transformIndex)) {
                                    transformIndex = transformIndexesAltDict[transformIndex];
                                }
                            }
                            Transform transform = motionTransforms[transformIndex];
                            if (step.keyFrame.hasPositions[j]) {
                                Vector3 value = step.keyFrame.positions[j];
                                if (runtimeAnimation.isMirrored) {
                                    // Mirroring flips position across the x axis; rotations flip
                                    // their y and z Euler angles below, and scales are left as
                                    // they are.
                                    value.x = -value.x;
                                }
                                if (step.keyFrame.isTranslation) {
                                    runtimeAnimation.diffPositions[j] = value;
                                } else {
                                    runtimeAnimation.diffPositions[j] = value - transform.localPosition;
                                }
                            }
                            if (step.keyFrame.hasRotations[j]) {
                                Quaternion value = step.keyFrame.rotations[j];
                                if (runtimeAnimation.isMirrored) {
                                    Vector3 eulerAngles = value.eulerAngles;
                                    eulerAngles.z = -eulerAngles.z;
                                    eulerAngles.y = -eulerAngles.y;
                                    value = Quaternion.Euler(eulerAngles);
                                }
                                if (step.keyFrame.isTranslation) {
                                    runtimeAnimation.diffRotations[j] = value;
                                } else {
                                    Quaternion currentRotation = transform.localRotation;
                                    // The difference is chosen so that diff * current equals the
                                    // target, which is the order UpdateMotionTransforms multiplies
                                    // in.
                                    Quaternion diff = value * Quaternion.Inverse(currentRotation);
                                    runtimeAnimation.diffRotations[j] = diff;
                                }
                            }
                            if (step.keyFrame.hasScales[j]) {
                                if (step.keyFrame.isTranslation) {
                                    runtimeAnimation.diffScales[j] = step.keyFrame.scales[j];
                                } else {
                                    runtimeAnimation.diffScales[j] = step.keyFrame.scales[j] - transform.localScale;
                                }
                            }
                        }
                        // Progress starts from 0 so the first frame adds the change from the
                        // step's start.
                        runtimeAnimation.stepStatus[i] = 1;
                        runtimeAnimation.lastEasingProgression = 0;
                    }
                    // Recomputed from the current speed each frame, so changing speed mid-step
                    // rescales progress, while start times already set stay as they were.
                    float timeScale = 1 / speed * (1 / runtimeAnimation.currentAnimation.speed);
                    // Example: start 10, duration 2, factor 1, time 11 gives 0.5.
                    float progression = (time - stepStartTime) / (step.duration * timeScale);
                    // Progress past 1 is clamped so the step ends exactly on its full change; the
                    // animation ends when this is its last step.
                    if (progression > 1) {
                        runtimeAnimation.stepStatus[i] = 2;
                        progression = 1;
                        if (runtimeAnimation.currentStepIndex >= runtimeAnimation.currentAnimation.steps.Length - 1) {
                            runtimeAnimation.isPlaying = false;
                        }
                    }
                    // LerpUnclamped below keeps eased values outside 0 to 1 as they are.
                    float easedProgression = Easing.Interpolate(progression, step.easing, step.overshoot, step.period);
                    for (int j = 0; j < step.keyFrame.transformIndexes.Length; j++) {
                        int transformIndex = step.keyFrame.transformIndexes[j];
                        if (runtimeAnimation.isUsingAltIndexes) {
                            if (transformIndexesAltDict.ContainsKey(transformIndex)) {
                                transformIndex = transformIndexesAltDict[transformIndex];
                            }
                        }
                        Transform transform = motionTransforms[transformIndex];
                        if (step.keyFrame.hasPositions[j]) {
                            // Only the change in progress is added, so a step's additions sum to
                            // diff times its final eased value. Example: diff (2,0,0) going from
                            // 0.25 to 0.5 adds (0.5,0,0).
                            accDiffPositions[transformIndex] += runtimeAnimation.diffPositions[j] * easedProgression - runtimeAnimation.diffPositions[j] * runtimeAnimation.lastEasingProgression;
                            hasAccDiffPositions[transformIndex] = true;
                        }
                        if (step.keyFrame.hasRotations[j]) {
                            Quaternion linit = Quaternion.identity;
                            // The rotation for this frame is the rotation at the current progress
                            // undone by the rotation at the last progress; it is multiplied on the
                            // left of the accumulator, in the same way as other animations'
                            // changes.
                            Quaternion thisStepInitSlerped = Quaternion.LerpUnclamped(linit, runtimeAnimation.diffRotations[j], easedProgression);
                            Quaternion lastStepInitSlerped = Quaternion.LerpUnclamped(linit, runtimeAnimation.diffRotations[j], runtimeAnimation.lastEasingProgression);
                            accDiffRotations[transformIndex] = thisStepInitSlerped * Quaternion.Inverse(lastStepInitSlerped) * accDiffRotations[transformIndex];
                            hasAccDiffRotations[transformIndex] = true;
                        }
                        if (step.keyFrame.hasScales[j]) {
                            accDiffScales[transformIndex] += runtimeAnimation.diffScales[j] * easedProgression - runtimeAnimation.diffScales[j] * runtimeAnimation.lastEasingProgression;
                            hasAccDiffScales[transformIndex] = true;
                        }
                    }
                    runtimeAnimation.lastEasingProgression = easedProgression;
                    // Ending works as in the zero-duration case: a looping animation restarts,
                    // otherwise the callback runs.
                    if (!runtimeAnimation.isPlaying) {
                        if (runtimeAnimation.currentAnimation.isLooping) {
                            runtimeAnimations[runtimeAnimationIndex] = runtimeAnimation;
                            runtimeAnimation.callback?.Invoke();
                            PlayAnimation(runtimeAnimation.currentAnimation, runtimeAnimation.callback, false, runtimeAnimation.isMirrored, runtimeAnimation.isUsingAltIndexes, false);
                            return;
                        } else if (runtimeAnimation.callback != null) {
                            runtimeAnimations[runtimeAnimationIndex] = runtimeAnimation;
                            runtimeAnimation.callback();
                            return;
                        }
                    }
                }
            }
            runtimeAnimations[runtimeAnimationIndex] = runtimeAnimation;
        }

        /// <summary>
        /// Sets transforms directly to the keyframe values, bypassing the accumulators. Changes already
        /// accumulated this frame for those channels are dropped, so the keyframe values hold.
        /// </summary>
        public void PlayKeyFrame(SvAnimationKeyFrame keyFrame, bool isMirrored = false, bool isUsingAltIndexes = false) {
            // Also used to snap to the last keyframe when stopping. Mirroring and index remapping
            // match UpdateAnimation.
            for (int i = 0; i < keyFrame.transformIndexes.Length; i++) {
                int transformIndex = keyFrame.transformIndexes[i];
                if (isUsingAltIndexes) {
                    if (transformIndexesAltDict.ContainsKey(transformIndex)) {
                        transformIndex = transformIndexesAltDict[transformIndex];
                    }
                }
                Transform transform = motionTransforms[transformIndex];
                if (keyFrame.hasPositions[i]) {
                    // Only the value is reset; a raised flag stays up, so UpdateMotionTransforms
                    // adds nothing for this channel.
                    accDiffPositions[transformIndex] = Vector3.zero;
                    if (isMirrored) {
                        Vector3 value = keyFrame.positions[i];
                        value.x = -value.x;
                        transform.localPosition = value;
                    } else {
                        transform.localPosition = keyFrame.positions[i];
                    }
                }
                if (keyFrame.hasRotations[i]) {
                    accDiffRotations[transformIndex] = Quaternion.identity;
                    if (isMirrored) {
                        Vector3 eulerAngles = keyFrame.rotations[i].eulerAngles;
                        eulerAngles.z = -eulerAngles.z;
                        eulerAngles.y = -eulerAngles.y;
                        transform.localRotation = Quaternion.Euler(eulerAngles);
                    } else {
                        transform.localRotation = keyFrame.rotations[i];
                    }
                }
                if (keyFrame.hasScales[i]) {
                    accDiffScales[transformIndex] = Vector3.zero;
                    transform.localScale = keyFrame.scales[i];
                }
            }
        }

        /// <summary>
        /// The parameter hides the field; Awake passes the field by ref. GetComponentsInChildren
        /// returns the root before its descendants, so a root's index comes before its children's.
        /// Overlapping roots give a transform more than one index.
        /// </summary>
        public void PrepareTransformArray(ref Transform[] motionTransforms) {
            List<Transform> list = new List<Transform>();
            for (int i = 0; i < motionRoots.Length; i++) {
                list.AddRange(motionRoots[i].GetComponentsInChildren<Transform>(true));
            }
            for (int i = 0; i < presetMotionTransforms.Length; i++) {
                list.Add(presetMotionTransforms[i]);
            }
            motionTransforms = list.ToArray();
        }

        [Serializable]
        private struct RuntimeAnimation {
            public bool isPlaying;
            public bool isPaused;
            public bool isMirrored;
            public bool isUsingAltIndexes;
            public SvAnimation currentAnimation;
            /// <summary>
            /// Index of the step now running, or -1 before the first step begins.
            /// </summary>
            public int currentStepIndex;
            public int[] stepStatus;
            public float[] stepStartTimes;
            /// <summary>
            /// Change of each keyframe entry for the running step, taken when the step begins.
            /// </summary>
            public Vector3[] diffPositions;
            public Quaternion[] diffRotations;
            public Vector3[] diffScales;
            /// <summary>
            /// Eased progress of the previous frame; the difference from the current value is what
            /// gets accumulated.
            /// </summary>
            public float lastEasingProgression;
            /// <summary>
            /// Called when the animation ends, at each loop end for looping animations, or on
            /// StopAnimations with includeCallbacks.
            /// </summary>
            public Action callback;
        }

    }
}
