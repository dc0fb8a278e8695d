/// <summary>
/// A base timed event that is serialized to INI sections. serialize writes a type ID and the time.
/// FromSection rebuilds an event only when the section's type matches this instance's typeID,
/// calling the virtual parse and then setting time. Subclasses override typeID, parse, Copy and
/// DoesHaveSameData to carry their own data. FromSection is an instance method, so it is called on
/// an event of the wanted type.
/// </summary>
public class TrackEvent {

	public int time;
	/// <summary>
	/// The copy constructor copies this value, but serialize here does not write it.
	/// </summary>
	public float extraValue = -1f; 

	public TrackEvent() {
	}

	public TrackEvent(TrackEvent other) {
		this.time = other.time;
		this.extraValue = other.extraValue;
	}

	public TrackEvent (int time) {
		this.time = time;
	}

	public virtual int typeID() {
		return 9;
	}

	public virtual void serialize(IniFile.Section section) {
		section.setValue("type", InvariantConvert.FormatInt(typeID()));
		section.setValue("time", InvariantConvert.FormatInt(time));
	}

	public TrackEvent FromSection(IniFile.Section section) {
		if (InvariantConvert.ParseInt(section.getValue("type")) == typeID()) {
			TrackEvent e = parse(section);

			e.time = InvariantConvert.ParseInt(section.getValue("time"));
			return e;
		} else {
			// A mismatched type gives null rather than an exception.
			return null;
		}
	}

	protected virtual TrackEvent parse(IniFile.Section section) {
		return new TrackEvent() {
			time = InvariantConvert.ParseInt(section.getValue("time"))
		};
	}

	public override string ToString() {
		return "TrackEvent@" + InvariantConvert.FormatInt(time);
	}

	public virtual TrackEvent Copy() {
		return new TrackEvent(this);
	}

	public virtual bool DoesHaveSameData (TrackEvent e) {
		// Only type IDs are compared, and time is not part of the comparison.
		return typeID() == e.typeID();
	}
}
