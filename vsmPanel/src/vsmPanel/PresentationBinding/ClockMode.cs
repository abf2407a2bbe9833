/*
 * Six clock display styles; Analog, value zero, is the default.
 */
namespace vsmPanel.PresentationBinding
{
	public enum ClockMode
	{
		Analog,
		AnalogDigital,
		AnalogTimer,
		Digital,
		DigitalWithDate,
		DigitalTimer
	}
}
