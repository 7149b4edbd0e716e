// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform with real hierarchy math, for running the project's code outside Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public class Transform : Component
    {
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        internal virtual Vector3 GetLocalPosition() => localPositionValue;

        internal virtual void SetLocalPosition(Vector3 value) => localPositionValue = value;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public virtual void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            for (Transform ancestor = parent; ancestor is not null; ancestor = ancestor.parentTransform)
            {
                if (ReferenceEquals(ancestor, this))
                {
                    Debug.LogError($"Cannot parent '{name}' under itself or one of its children");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (parentTransform is not null)
            {
                HostLoop.RemoveReference(parentTransform.children, this);
            }
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent is null ? Vector3.one : parent.lossyScale;
                localScaleValue = new Vector3(SafeDivide(worldScale.x, parentScale.x), SafeDivide(worldScale.y, parentScale.y),
                    SafeDivide(worldScale.z, parentScale.z));
            }
            HostLoop.RefreshTree(gameObject);
        }

        internal void DetachFromParent()
        {
            if (parentTransform is not null)
            {
                HostLoop.RemoveReference(parentTransform.children, this);
            }
            parentTransform = null;
        }

        /// <summary>Lets a RectTransform replace the plain Transform of its GameObject in place.</summary>
        internal void TakeOver(Transform old)
        {
            SetLocalPosition(old.GetLocalPosition());
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
            parentTransform = old.parentTransform;
            if (parentTransform is not null)
            {
                parentTransform.children[parentTransform.children.FindIndex(entry => ReferenceEquals(entry, old))] = this;
            }
            foreach (Transform child in old.children)
            {
                child.parentTransform = this;
                children.Add(child);
            }
            old.children.Clear();
        }

        /// <summary>Copies the local placement (and a RectTransform's layout) of another transform.</summary>
        internal virtual void CopyLocalFrom(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
        }

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotationValue.eulerAngles;
            set => localRotationValue = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => parentTransform is null ? GetLocalPosition() : parentTransform.TransformPoint(GetLocalPosition());
            set => SetLocalPosition(parentTransform is null ? value : parentTransform.InverseTransformPoint(value));
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores rotation. Unity derives lossyScale from
        /// the full world matrix, so the two can differ when rotated transforms in the chain carry
        /// unequal scales.
        /// </summary>
        public Vector3 lossyScale => parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = GetLocalPosition() + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform is null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform is null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - GetLocalPosition());
            return new Vector3(SafeDivide(unrotated.x, localScaleValue.x), SafeDivide(unrotated.y, localScaleValue.y),
                SafeDivide(unrotated.z, localScaleValue.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotationValue = localRotationValue * delta;
            }
            else
            {
                rotation = delta * rotation;
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion delta = Quaternion.AngleAxis(angle, axis);
            position = point + delta * (position - point);
            rotation = delta * rotation;
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        private static float SafeDivide(float value, float divisor) => divisor == 0f ? 0f : value / divisor;
    }

    /// <summary>
    /// The rect's size is sizeDelta plus the anchors' share of the parent rect; localPosition is the
    /// anchor reference point (from the anchors and the pivot) plus anchoredPosition.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPositionValue;
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private float localZ;

        public Vector2 anchoredPosition
        {
            get => anchoredPositionValue;
            set => anchoredPositionValue = value;
        }

        public Vector2 sizeDelta
        {
            get => sizeDeltaValue;
            set => ChangeLayout(() => sizeDeltaValue = value);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDeltaValue;
                if (parent is RectTransform parentRect)
                {
                    Vector2 parentSize = parentRect.rect.size;
                    size.x += (anchorMaxValue.x - anchorMinValue.x) * parentSize.x;
                    size.y += (anchorMaxValue.y - anchorMinValue.y) * parentSize.y;
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        internal override void CopyLocalFrom(Transform source)
        {
            base.CopyLocalFrom(source);
            if (source is RectTransform rectSource)
            {
                anchorMinValue = rectSource.anchorMinValue;
                anchorMaxValue = rectSource.anchorMaxValue;
                anchoredPositionValue = rectSource.anchoredPositionValue;
                sizeDeltaValue = rectSource.sizeDeltaValue;
                pivotValue = rectSource.pivotValue;
                localZ = rectSource.localZ;
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return new Vector3(reference.x + anchoredPositionValue.x, reference.y + anchoredPositionValue.y, localZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            anchoredPositionValue = new Vector2(value.x - reference.x, value.y - reference.y);
            localZ = value.z;
        }

        public override void SetParent(Transform parent, bool worldPositionStays)
        {
            ChangeLayout(() => base.SetParent(parent, worldPositionStays));
        }

        private Vector2 AnchorReference()
        {
            if (parent is not RectTransform parentRect)
            {
                return Vector2.zero;
            }
            Rect parentArea = parentRect.rect;
            return new Vector2(
                parentArea.x + Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x) * parentArea.width,
                parentArea.y + Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y) * parentArea.height);
        }

        /// <summary>Applies a change and sends OnRectTransformDimensionsChange to every rect whose size it changed.</summary>
        private void ChangeLayout(Action change)
        {
            var sizes = new List<(RectTransform, Vector2)>();
            CollectSizes(this, sizes);
            change();
            foreach ((RectTransform rectTransform, Vector2 oldSize) in sizes)
            {
                Vector2 newSize = rectTransform.rect.size;
                if (newSize.x != oldSize.x || newSize.y != oldSize.y)
                {
                    HostLoop.SendToLiveComponents(rectTransform.gameObject, "OnRectTransformDimensionsChange");
                }
            }
        }

        private static void CollectSizes(RectTransform rectTransform, List<(RectTransform, Vector2)> sizes)
        {
            sizes.Add((rectTransform, rectTransform.rect.size));
            foreach (Transform child in rectTransform.children)
            {
                if (child is RectTransform childRect)
                {
                    CollectSizes(childRect, sizes);
                }
            }
        }
    }
}
