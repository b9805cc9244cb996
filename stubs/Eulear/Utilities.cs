// Stand-in for the chip vendor's TorreVik.Eulear.Utilities (not served): points of curves and the entry point that
// opens devices and runs their actions (here on simulated hearing aids, see Simulation/).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TorreVik.Eulear.EulearApi;
using TorreVik.Eulear.EulearApi.PropertyItems;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// A point of a curve; Y can be changed in place.
    /// </summary>
    public class Point2D
    {
        public Point2D(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }

        public decimal X { get; }

        public decimal Y { get; set; }

        public override string ToString() => $"{X}:{Y}";
    }

    /// <summary>
    /// The points of a curve, in order.
    /// </summary>
    public class PointCollection : Collection<Point2D>
    {
        public void AddRange(IEnumerable<Point2D> points)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            foreach (var point in points)
                Add(point);
        }
    }

    /// <summary>
    /// Opens devices, runs named actions on them and closes them. Every device is a simulated hearing aid reached
    /// through its <see cref="CreateDeviceParams"/>; what an action does is described in Simulation/DeviceLayout.cs.
    /// </summary>
    public class Eulear
    {
        /// <summary>
        /// Opens the aid the parameters name. The device's tree starts as a copy of the aid's stored memory; the read
        /// actions refresh it from there.
        /// </summary>
        public Device CreateDevice(CreateDeviceParams createParams)
        {
            if (createParams == null)
                throw new ArgumentNullException(nameof(createParams));
            return createParams.Aid.Open();
        }

        /// <summary>
        /// Runs the action named <paramref name="actionName"/> with the parameters staged in
        /// <c>device.Actions[actionName]</c> and returns its outputs (empty for actions without outputs).
        /// </summary>
        public IEnumerable<PropertyItem> ExecuteAction(string actionName, Device device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            if (device.IsClosed)
                throw new InvalidOperationException("The device has been closed");
            return device.Aid.Execute(actionName, device);
        }

        /// <summary>
        /// Closes the device; the aid keeps its stored memory for the next connection.
        /// </summary>
        public void CloseDevice(Device device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            device.IsClosed = true;
        }
    }
}
