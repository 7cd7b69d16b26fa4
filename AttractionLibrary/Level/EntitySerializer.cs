/*
 * Reads and writes level entities as XML, handing each component element to the editor's component
 * serializer. Deserialize fills a given entity, or finds one by its tag or creates one, then adds
 * every child element as a component. Serialize stores prefab instances as base name, position and
 * the components that differ from the template. Other entities are stored as tag, group and all
 * their components.
 */
using System.Xml.Linq;

using Artemis;

using AttractionLibrary.Components;
using AttractionLibrary.Templates;

namespace AttractionLibrary.Level
{
    public class EntitySerializer 
    {
        public Artemis.Entity Deserialize(XElement element, Entity entity, EntityWorld world)
        {
            // Tag, group and enabling apply only when no entity is passed in; a passed entity just
            // receives the components. A tag that already names an entity reuses that entity
            // instead of creating a second one.
            if (entity == null)
            {
                XAttribute att = element.Attribute("tag");

                if (att != null && !string.IsNullOrEmpty(att.Value))
                {
                    entity = world.TagManager.GetEntity(att.Value);
                }

                if (entity == null)
                {
                    entity = world.CreateEntity();
                    if (att != null && att.Value.Length > 0)
                    {
                        entity.Tag = att.Value;
                    }
                }
                entity.Enabled = true;

                att = element.Attribute("group");

                if (att != null && att.Value.Length > 0)
                {
                    entity.Group = att.Value;
                }
            }

            // create the entities from the xml
            foreach (XElement componentElement in element.Elements())
            {
                Editor.ComponentSerializer.Deserialize(componentElement, entity);
            }

            // Refresh lets the world's systems see the components just added.
            entity.Refresh();

            return entity;
        }

        public XElement Serialize(XElement element, Entity entity, EntityWorld world)
        {
            // A null element is returned as null, and entities failing any check add nothing.
            if (element != null && 
                entity.isActive && 
                entity.Enabled && 
                entity.Group != "ground_texture")
            {
                string tag = entity.Tag ?? "";
                string group = entity.Group ?? "";

                PrefabComponent pfc = entity.GetComponent<PrefabComponent>();

                if (pfc != null)
                {
                    // Prefab entities are expected to have a PhysicsComponent, since its position
                    // is always written.
                    PhysicsComponent pc = entity.GetComponent<PhysicsComponent>();

                    XElement entityElement = new XElement("prefab",
                        new XAttribute("base", pfc.Base),
                        new XAttribute("X", pc.Position.X),
                        new XAttribute("Y", pc.Position.Y));

                    if(!string.IsNullOrEmpty(entity.Tag))
                    {
                        entityElement.Add(new XAttribute("tag",entity.Tag));
                    }

                    SerializedTemplate template = SerializedTemplate.GetByName(pfc.Base);

                    foreach (var comp in entity.Components)
                    {
                        // Finds the template's component of the same registered type. A null
                        // result means the instance has a component the prefab lacks, so that
                        // component is always written.
                        var tempComp = template.Template.GetComponent(ComponentTypeManager.GetTypeFor(comp.GetType()));

                        // only serialize if something isn't identical in both the prefab default and the instance
                        if (tempComp == null || !comp.Equals(tempComp))
                        {
                            Editor.ComponentSerializer.Serialize(entityElement, comp);
                        }
                    }

                    // A rotation of zero is left out of the element.
                    if(pc.Rotation != 0f)
                    {
                        entityElement.Add(new XAttribute("rotation", pc.Rotation));
                    }

                    element.Add(entityElement);
                }
                else
                {
                    // Tag and group are always written, as empty strings when unset.
                    XElement entityElement = new XElement("entity", new XAttribute("tag", tag), new XAttribute("group", group));

                    var components = entity.Components;

                    foreach (var comp in components)
                    {
                        Editor.ComponentSerializer.Serialize(entityElement, comp);
                    }

                    // IsEmpty ignores attributes, so an entity whose components produced no child
                    // elements is left out.
                    if (!entityElement.IsEmpty)
                    {
                        element.Add(entityElement);
                    }
                }
            }

            return element;
        }
    }
}
