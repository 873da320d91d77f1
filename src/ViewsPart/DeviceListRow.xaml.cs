/*
 * Shows a bound Bluetooth LE device's Id, uppercased, in a row label whenever the binding context
 * changes.
 */
using System;

using Xamarin.Forms;
using Plugin.BLE.Abstractions.Contracts;

namespace MitaTo.ViewsPart {
	public partial class DeviceListRow : ContentView {

		IDevice _device { get; set; }

		public DeviceListRow() {
			InitializeComponent();
		}

		protected override void OnBindingContextChanged() {
			_device = (IDevice)this.BindingContext;
			// A null context returns early, leaving the label's previous text unchanged.
			if (_device == null) {
				base.OnBindingContextChanged();
				return;
			}

			//Guid.ToSTring -> "38400000-8cf0-11bd-b23e-10b96e40000d"
			if (!String.IsNullOrWhiteSpace(_device.Id.ToString())) {
				id_label.Text = _device.Id.ToString().ToUpper();
			}

			base.OnBindingContextChanged();
		}
	}
}
