/*
 * A data component that holds a 3D model together with its rotation, scale, center offset and
 * visibility. Equality is by value: two instances are equal when these five fields match, with the
 * model compared as a reference. HideMeshes is not part of that comparison.
 */
using System;
using System.Collections.Generic;
using Artemis;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AttractionLibrary.Components
{
    public class ModelComponent : Component
    {
        public Model Model;

        public Vector3 Rotation = Vector3.Zero;
        public float Scale = 0.2f;
        public Vector3 CenterOffset = (Vector3)Globals.Misc.MODEL_OFFSET;
        public bool Visible = true;

        public Dictionary<string, int> HideMeshes = new Dictionary<string, int>();

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            ModelComponent m = obj as ModelComponent;
            if ((object)m == null) return false;
            // Hands off to the overloaded operator, so Equals and == always agree.
            return this == m;
        }

        public static bool operator ==(ModelComponent a, ModelComponent b)
        {
            // Also covers the case where both are null, before either one is dereferenced.
            if (Object.ReferenceEquals(a, b)) return true;
            if ((object)a == null || (object)b == null) return false;

            return (a.Rotation == b.Rotation &&
            a.Scale == b.Scale &&
            a.Model == b.Model &&
            a.CenterOffset == b.CenterOffset &&
            a.Visible == b.Visible);
        }

        public static bool operator !=(ModelComponent a, ModelComponent b)
        {
            return !(a == b);
        }
    }
}
