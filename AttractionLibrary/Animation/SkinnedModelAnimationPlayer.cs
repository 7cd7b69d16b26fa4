/*
 * Poses and draws a model for the entity it is attached to. setTag fills the clip table from
 * content. updateAnimation writes each bone's local transform from the current clip's keyframes
 * and then chains those into model-space transforms. Draw places the transforms at the entity's
 * physics position using its model component. The model comes from the model component when it has
 * one, otherwise from the constructor, and the two transform buffers are resized whenever that
 * model's bone count changes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AttractionLibrary.Components;
using AttractionLibrary.SkinnedModel;

namespace AttractionLibrary.Animation
{
    /// <summary>
    /// Plays the keyframed clips of a model. The clips of a tag are the content asset
    /// Animations\tag, a list of clips named by their Name. The model is drawn where the
    /// target's physics component is, with its model component's rotation, scale, offset
    /// and visibility.
    /// </summary>
    public class SkinnedModelAnimationPlayer : AnimationPlayer<SkinnedModelAnimation>
    {
        private Model _model;
        private Matrix[] _boneTransforms;
        private Matrix[] _worldTransforms;

        public SkinnedModelAnimationPlayer()
        {
        }

        public SkinnedModelAnimationPlayer(Model model)
        {
            _model = model;
        }

        public Model Model
        {
            get { return _model; }
        }

        private ModelComponent modelComponent()
        {
            return Target == null ? null : Target.GetComponent<ModelComponent>();
        }

        private Model currentModel()
        {
            ModelComponent component = modelComponent();
            // A model set on the entity's model component takes precedence over the one passed to
            // the constructor.
            return component != null && component.Model != null ? component.Model : _model;
        }

        protected override void setTag(string tag)
        {
            _animations.Clear();
            // The table is emptied first, so an empty tag or a missing content manager leaves no
            // clips rather than the previous tag's clips.
            if (string.IsNullOrEmpty(tag) || _contentManager == null) return;
            foreach (SkinnedModelAnimation clip in _contentManager.Load<List<SkinnedModelAnimation>>("Animations\\" + tag))
            {
                // Clips that share a Name overwrite each other; the last one loaded stays.
                _animations[clip.Name] = clip;
            }
        }

        /// <summary>
        /// Works out each bone's transform from the keyframes reached so far.
        /// </summary>
        protected override void updateAnimation()
        {
            Model model = currentModel();
            if (model == null || CurrentAnimation == null) return;

            if (_boneTransforms == null || _boneTransforms.Length != model.Bones.Count)
            {
                _boneTransforms = new Matrix[model.Bones.Count];
                _worldTransforms = new Matrix[model.Bones.Count];
            }

            // Starting from the model's own bone transforms leaves any bone that no reached
            // keyframe mentions in its default pose.
            model.CopyBoneTransformsTo(_boneTransforms);
            foreach (Keyframe keyframe in CurrentAnimation.Keyframes)
            {
                // Keyframes are expected in time order: the loop stops at the first one after
                // Elapsed. Among the reached keyframes for one bone, the latest in the list wins.
                if (keyframe.Time > Elapsed) break;
                // Keyframes for bones the model lacks are skipped.
                if (keyframe.Bone < _boneTransforms.Length)
                {
                    _boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }

            // Each bone is combined with its parent's already computed transform, so this relies
            // on every parent having a lower index than its children. Local times parent gives the
            // model-space transform in XNA's row-vector order.
            for (int bone = 0; bone < _boneTransforms.Length; bone++)
            {
                ModelBone parent = model.Bones[bone].Parent;
                _worldTransforms[bone] = parent == null ? _boneTransforms[bone] : _boneTransforms[bone] * _worldTransforms[parent.Index];
            }
        }

        public void Draw(Camera2D camera)
        {
            Model model = currentModel();
            PhysicsComponent physics = Target == null ? null : Target.GetComponent<PhysicsComponent>();
            ModelComponent component = modelComponent();
            if (model == null || physics == null || component == null || !component.Visible) return;

            // When Draw runs before any update has filled the buffer, the mesh bones fall back to
            // the model's absolute bind pose.
            if (_worldTransforms == null || _worldTransforms.Length != model.Bones.Count)
            {
                _worldTransforms = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(_worldTransforms);
            }

            // Scale, then rotation, then translation. The translation is the physics position in
            // metres with z of zero, plus CenterOffset, converted to pixels: position (2, 3) with
            // offset (0, -1, 0) gives (128, 128, 0).
            Matrix world = Matrix.CreateScale(component.Scale) *
                Matrix.CreateFromYawPitchRoll(component.Rotation.Y, component.Rotation.X, component.Rotation.Z) *
                Matrix.CreateTranslation(ConvertUnits.ToDisplayUnits(new Vector3(physics.Position, 0f) + component.CenterOffset));

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Effects without world, view and projection matrices keep whatever matrices
                    // they had and are still drawn.
                    IEffectMatrices matrices = effect as IEffectMatrices;
                    if (matrices != null)
                    {
                        matrices.World = _worldTransforms[mesh.ParentBone.Index] * world;
                        matrices.View = camera.ModelView;
                        matrices.Projection = camera.ModelProjection;
                    }
                }
                mesh.Draw();
            }
        }
    }
}
