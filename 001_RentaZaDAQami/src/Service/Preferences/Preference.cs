/*
 * Holds one named, categorized setting of type T with a default and a current value, and raises
 * property-change notification only when the value actually changes. Derived classes decide how
 * the value is written to XML and read back from it. WindowLocationPreference stores a
 * WindowLocation as a child element, named after the preference, under its category element.
 */
using System;
using RentaZa.DAQami.ViewModels;
using System.Xml.Linq;

namespace RentaZa.DAQami.Service.Preferences
{
  public abstract class Preference<T> : DAQamiViewModelBase, IPreference
  {
    private readonly PreferenceCategory _category;
    private readonly string _name;
    private readonly T _defaultValue;
    private T _value;

    public Preference(PreferenceCategory category, string name, T defaultValue)
    {
      _category = category;
      _name = name;
      _defaultValue = defaultValue;

      // The assignment goes through the setter, so a notification is raised only when the default
      // differs from default(T).
      Value = defaultValue;
    }

    public PreferenceCategory Category
    {
      get
      {
        return _category;
      }
    }

    public string Name
    {
      get
      {
        return _name;
      }
    }

    public T DefaultValue
    {
      get
      {
        return _defaultValue;
      }
    }

    public T Value
    {
      get
      {
        return _value;
      }
      set
      {
        // Going from null to null is no change. A non-null old value is compared with Equals, so
        // replacing it with null counts as a change.
        if ((_value == null && value != null) || (_value != null && !_value.Equals(value)))
        {
          _value = value;

          OnPropertyChanged(() => Value);
        }
      }
    }

    public abstract void Serialize(XElement categoryElement);
    public abstract void Deserialize(XElement categoryElement, XElement valueElement);
  }

  public class WindowLocationPreference : Preference<WindowLocation>
  {
    public WindowLocationPreference()
      : base(PreferenceCategory.General, "WindowLocation", WindowLocation.GetDefaultValue())
    {
    }

    public override void Serialize(XElement categoryElement)
    {
      var windowLocationElement = new XElement(Name);
      Value.Serialize(windowLocationElement);
      categoryElement.Add(windowLocationElement);
    }

    public override void Deserialize(XElement categoryElement, XElement valueElement)
    {
      // The change notification fires for the new, still-empty WindowLocation, because Deserialize
      // fills in its placement only afterwards.
      Value = new WindowLocation();
      Value.Deserialize(valueElement);
    }
  }
}
