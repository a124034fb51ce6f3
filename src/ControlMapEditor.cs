/*
 * Builds key bindings from edit-action types found by reflection and from control maps loaded from
 * files, JSON or an embedded resource. Both loaders first index every concrete EditAction subclass
 * by its simple type name. They then walk the map's specs, attach the matching action to each spec
 * and record it under its key pair. FindAction resolves a key pair to an action through that
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using TextEditorPlus.Common;
using TextEditorPlus.Actions;

public sealed class ControlMapEditor
{
 /// <summary>
 /// Static, so the work in EnsureLoaded runs once for the whole type and is shared by all
 /// instances.
 /// </summary>
 private static bool loaded;
 private ControlMap controlMap = new ControlMap();
 private Dictionary<ValueTuple<Keys, Keys>, ControlSpec> keyBindings = new Dictionary<ValueTuple<Keys, Keys>, ControlSpec>();
 private Dictionary<string, EditAction> actions = new Dictionary<string, EditAction>();
 public ControlMapEditor()
 {
 }
 public List<ControlSpec> GetControlSpecs()
 {
 return (controlMap.ControlSpecs);
 }
 public List<string> LoadMappings(string defaultMapPath, string userMapPath, List<string> customActions)
 {
 List<string> messages = new List<string>();
 Type actionType = typeof(EditAction);
 ControlMap userMap;
 foreach (Type type in Assembly.GetAssembly(actionType).GetTypes())
 {
 if (actionType.IsAssignableFrom(type) && !type.IsAbstract)
 {
 // Instances are created without running any constructor, so the field initialisers and
 // constructor logic of the action types are skipped.
 EditAction action = FormatterServices.GetUninitializedObject(type) as EditAction;
 action.UserAction = false;
 // The indexer overwrites, so a second type with the same simple name replaces the first, even when
 // the two types sit in different namespaces.
 actions[type.Name] = action;
 }
 }
 ValueTuple<Keys, Keys> keys;
 List<string> warnings;
 foreach (string customAction in customActions)
 {
 // Each custom action name yields exactly one warning line; the names are not used in any other
 // way.
 warnings = CreateCustomActionWarning(customAction);
 messages.AddRange(warnings);
 }
 controlMap = ControlMap.Load(defaultMapPath) ?? new ControlMap();
 keyBindings.Clear();
 // User specs are appended after the default ones. In the loop below, a user binding for a key
 // pair that is already taken therefore replaces the default and adds a duplicate message.
 if ((userMap = ControlMap.Load(userMapPath)) != null)
 {
 userMap.ControlSpecs.ForEach(new Action<ControlSpec>(AddControlSpec));
 }
 else
 {
 messages.Add("Could not open keymap file for reading: " + userMapPath);
 }
 foreach (ControlSpec spec in controlMap.ControlSpecs)
 {
 if (actions.ContainsKey(spec.ActionName))
 {
 spec.SetAction(actions[spec.ActionName]);
 // A primary key of zero means the spec has an action but no shortcut, so the action is resolved
 // but not bound.
 if (spec.GetKey() != 0)
 {
 keys = new ValueTuple<Keys, Keys>(spec.GetKey(), spec.GetSecondaryKey());
 if (!keyBindings.ContainsKey(keys))
 {
 keyBindings.Add(keys, spec);
 }
 else
 {
 // The last spec wins: the message reports only the primary key, and the later spec replaces the
 // earlier binding.
 messages.Add(string.Format("Action defined more than once for keys {0}", spec.GetKey()));
 keyBindings[keys] = spec;
 }
 }
 }
 else
 {
 messages.Add("Undefined edit action for key file: " + spec.ActionName);
 }
 }
 return (messages);
 }
 public EditAction FindAction(Keys key, Keys secondaryKey)
 {
 ValueTuple<Keys, Keys> keys = new ValueTuple<Keys, Keys>(key, secondaryKey);
 // Returns null for an unbound pair; a key with no second stroke must be looked up with the same
 // secondary value the spec stored.
 if (!keyBindings.ContainsKey(keys))
 {
 return (null);
 }
 return (keyBindings[keys].GetAction());
 }
 private List<string> CreateCustomActionWarning(string customAction)
 {
 List<string> warnings = new List<string>();
 warnings.Add("Certain actions will not be available for mapping - CustomAction: " + customAction);
 return (warnings);
 }
 public static void EnsureLoaded()
 {
 if (loaded)
 {
 return;
 }
 // The flag is set before the resource is read, so a failure while loading is not retried on later
 // calls.
 loaded = true;
 using (Stream stream = typeof(ControlMapEditor).Assembly.GetManifestResourceStream("Resource_Cracker.Conf.keymap.edactions.xml"))
 {
 using (StreamReader reader = new StreamReader(stream))
 {
 EditorSettings.GetStore().LoadControlMap(reader.ReadToEnd());
 }
 }
 FontCache.SetBaseFont(EditorSettings.GetProperties().Font);
 }
 public void LoadControlMap(string json)
 {
 Type actionType = typeof(EditAction);
 Type[] types;
 EditAction action;
 Assembly assembly = Assembly.GetAssembly(actionType);
 try
 {
 types = assembly.GetTypes();
 }
 catch (ReflectionTypeLoadException ex)
 {
 // When some types cannot be loaded, the ones that did load are still scanned instead of failing
 // the whole load.
 types = ex.Types.Where(t => t != null).ToArray();
 }
 foreach (Type type in types)
 {
 if (actionType.IsAssignableFrom(type) && !type.IsAbstract)
 {
 action = FormatterServices.GetUninitializedObject(type) as EditAction;
 action.UserAction = false;
 actions[type.Name] = action;
 }
 }
 // Unlike LoadMappings, keyBindings is not cleared here, so bindings from earlier loads stay
 // unless a spec reuses their key pair. Unknown action names and duplicate key pairs pass without
 // any message.
 this.controlMap = ControlMap.FromJson(json) ?? new ControlMap();
 foreach (ControlSpec spec in controlMap.ControlSpecs)
 {
 EditAction mapped;
 if (spec.GetKey() != 0)
 {
 if (actions.TryGetValue(spec.ActionName, out mapped))
 {
 // These four actions are never bound from JSON, even when the map names them.
 if (!(spec.ActionName == "FastForwardAction" || spec.ActionName == "RewindAction" ||
spec.ActionName == "FindReplaceAction" || spec.ActionName == "CopyAsHexAction"))
 {
 spec.SetAction(mapped);
 keyBindings[new ValueTuple<Keys, Keys>(spec.GetKey(), spec.GetSecondaryKey())] = spec;
 }
 }
 }
 }
 }
 private void AddControlSpec(ControlSpec spec)
 {
 controlMap.ControlSpecs.Add(spec);
 }
}
