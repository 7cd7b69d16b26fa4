/*
 * Builds disabled prototype entities from XML and turns them into usable entities. The XML
 * constructor creates a disabled entity and reads its name, group and tag attributes. It
 * deserializes each child element as a component, adds a PrefabComponent naming the template, and
 * registers the template in the static name lookup and with the world. BuildEntity then either
 * re-enables the prototype itself when it has a tag, or clones every component onto the entity it
 * receives through CloneComponent. In both cases it can optionally place the result from an
 * XElement or a Vector2 argument.
 */
using System;
using System.Collections.Generic;
using Artemis;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AttractionLibrary.Editor;
using AttractionLibrary.Components;
using AttractionLibrary.Animation;

using System.Xml.Linq;
using System.Reflection;

using Microsoft.Xna.Framework.Content;
namespace AttractionLibrary.Templates
{
	public class SerializedTemplate : IEntityTemplate
	{
		/// <summary>
		/// Shared by all instances and incremented on every XML construction, even when a name is
		/// given, so an unnamed template becomes e.g. "autoname_3" if it is the third one parsed.
		/// </summary>
		private static int autonameID=0;
		/// <summary>
		/// Keyed by Name; registering a second template under the same name replaces the first.
		/// </summary>
		private static Dictionary<string,SerializedTemplate> _templates = new Dictionary<string,SerializedTemplate>();
		private Entity _template;
		public string Name { get; set; }

		public Entity Template {
			get { return _template; }
		}

		public SerializedTemplate(Entity entity)
		{
			_template = entity;
			// A random GUID name means GetByName only finds this template if the caller keeps the
			// Name string.
			Name = Guid.NewGuid().ToString();
			_templates[Name] = this;
		}

		public SerializedTemplate(EntityWorld world,XElement element)
		{
			autonameID++;
			_template = world.CreateEntity();
			// Kept disabled so the prototype is not live; only the tagged branch of BuildEntity
			// enables it.
			_template.Enabled = false;

			XAttribute temp = element.Attribute("name");
			if (temp != null && !string.IsNullOrEmpty(temp.Value))
				Name = temp.Value;
			else
				Name = "autoname_" + autonameID;

			temp = element.Attribute("group");
			if (temp != null && !string.IsNullOrEmpty(temp.Value))
				_template.Group = temp.Value;

			temp = element.Attribute("tag");
			if (temp != null && !string.IsNullOrEmpty(temp.Value))
				_template.Tag = temp.Value;


			foreach(XElement component in element.Elements())
				ComponentSerializer.Deserialize(component,_template);

			// Added after the deserialized components, so every clone also carries a
			// PrefabComponent naming its source template.
			_template.AddComponent(new PrefabComponent{Base = Name});

			_template.Refresh();

			// rajouter au dico
			_templates[Name] = this;

			world.SetEntityTemplate(Name, this);
		}

		/// <summary>
		/// A null element yields Vector2.Zero. Parsing with InvariantCulture reads "1.5" the same
		/// on any locale.
		/// </summary>
		private static Vector2 createVector2(XElement element)
		{
			Vector2 ret = Vector2.Zero;
			if (element != null )
			{
				float x = float.Parse(element.Attribute("X").Value,System.Globalization.CultureInfo.InvariantCulture);
				float y = float.Parse(element.Attribute("Y").Value,System.Globalization.CultureInfo.InvariantCulture);
				ret = new Vector2(x,y);

			}
			return ret;
		}

		/// <summary>
		/// args[0] may be an XElement (X/Y position, optional rotation and, for copies, a tag) or a
		/// Vector2; any other type leaves the position untouched.
		/// </summary>
		public Entity BuildEntity(Entity e, EntityWorld _world,params object[] args)
		{
			// Un template tagué est unique : on l'active lui-même au lieu d'en faire une copie //
			if (!string.IsNullOrEmpty(_template.Tag))
			{
				// For a tagged template the supplied entity is discarded, so every call moves and
				// re-enables the same single prototype entity.
				e.Delete();
				//Template bouge
				if (args.Length>0)
				{
					// The prototype needs a PhysicsComponent whenever a position argument is
					// passed.
					PhysicsComponent p =_template.GetComponent<PhysicsComponent>();

					if (args[0] is XElement)
					{
						XElement Element =(XElement) args[0];
						p.Position = createVector2( Element );

						XAttribute rotation = Element.Attribute("rotation");
						if (rotation!=null)
							p.Rotation = float.Parse(rotation.Value,System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (args[0] is Vector2 )
					{
						p.Position=(Vector2) args[0];
					}


				}
				_template.Enabled = true;
				_template.Refresh();
				return _template;
			}

			//Si non on copie tous les composants //


			if (!string.IsNullOrEmpty(_template.Group))
				e.Group = _template.Group;

			// Copies keep the prototype's component order, including its PrefabComponent.
			foreach (Component component in _template.Components)
				e.AddComponent(CloneComponent(component,e));

			if (args != null && args.Length > 0 )
			{
				// Runs after cloning, so the given position overrides the one copied from the
				// prototype.
				PhysicsComponent p =e.GetComponent<PhysicsComponent>();

				if (args[0] is XElement)
				{
					XElement Element =(XElement) args[0];
					p.Position = createVector2( Element );

					XAttribute rotation = Element.Attribute("rotation");
					if (rotation!=null)
						p.Rotation = float.Parse(rotation.Value,System.Globalization.CultureInfo.InvariantCulture);

					XAttribute tag = Element.Attribute("tag");
					if (tag!=null)
						e.Tag=tag.Value;


				}
				else if (args[0] is Vector2 )
				{
					p.Position=(Vector2) args[0];
				}
			}

			e.Refresh();

			return e;
		}



		/// <summary>
		/// AnimationComponent and PhysicsComponent get dedicated copies. Other types are built with
		/// their parameterless constructor and receive every public read/write property value, then
		/// triggers and movement components get extra handling.
		/// </summary>
		private Component CloneComponent(Component obj , Entity entity)
		{
			if (obj == null)
				return null;


			Type type = obj.GetType();
			if (obj is AnimationComponent)
			{
				AnimationComponent animation =(AnimationComponent)obj;

				AnimationComponent ret;
				// A skinned player is rebuilt around the same Model so the clone has its own
				// playback index.
				if (animation.AnimationPlayer is SkinnedModelAnimationPlayer)
				{
					ret = new AnimationComponent(entity,animation.Content, 
					                             new SkinnedModelAnimationPlayer(((SkinnedModelAnimationPlayer)animation.AnimationPlayer).Model));
				}
				else
				{
					ret = new AnimationComponent(entity,animation.Content);

				}

				ret.AnimationTag = animation.AnimationTag;
				ret.AnimationPlayer.AnimationIndex  = animation.AnimationPlayer.AnimationIndex;
				return ret;
			}

			Component clone = (Component) Activator.CreateInstance(type);
			if (obj is PhysicsComponent)
			{
				PhysicsComponent tempP = (PhysicsComponent) clone;
				PhysicsComponent originP = (PhysicsComponent) obj;
				tempP.BodyType = originP.BodyType;
				tempP.Friction = originP.Friction;
				tempP.IsSensor = originP.IsSensor;
				// Set to the new entity rather than copied from the prototype.
				tempP.ParentEntity = entity;
				tempP.PhysicsShape = originP.PhysicsShape;
				tempP.Position = originP.Position;
				tempP.Rotation = originP.Rotation;
				tempP.IgnoreCollisionsWithPlayer = originP.IgnoreCollisionsWithPlayer;
				tempP.CollisionGroup = originP.CollisionGroup;

				return tempP;
			}


			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
			{
				if (property.CanRead && property.CanWrite)
				{
					var getter = property.GetGetMethod(false);
					var setter = property.GetSetMethod(false);

					if (getter != null && setter != null)
					{
						Object temp = property.GetValue(obj,null);
						// Null values are skipped, leaving the constructor's default in the clone.
						if (temp != null)
							property.SetValue(clone,temp,null);
					}
				}
			}

			if (obj is TriggerComponent)
			{
				TriggerComponent template = obj as TriggerComponent;
				TriggerComponent cloneTrigger = clone as TriggerComponent;

				foreach (TriggerAction ta in template.Actions)
				{
					// Actions are added one by one through TriggerAction.MemberwiseClone, and the
					// active state is carried over by calling Activate.
					cloneTrigger.Actions.Add(TriggerAction.MemberwiseClone(ta));


				}
				if (template.IsActive())
				{
					cloneTrigger.Activate();

				}
			}
			else if (obj is MovementComponent)
			{
				MovementComponent origin = (MovementComponent) obj;
				MovementComponent clo = (MovementComponent) clone;

				clo.Nodes.AddRange(origin.Nodes);
			}

			return clone;
		}


		public T GetComponent<T>() where T : Component
		{
			return _template.GetComponent<T>();
		}

		public static SerializedTemplate GetByName(string name)
		{
			SerializedTemplate ret = null;
			// An unknown name returns null instead of throwing, because TryGetValue leaves ret at
			// its default.
			_templates.TryGetValue(name, out ret);
			return ret;
		}
	}
}
