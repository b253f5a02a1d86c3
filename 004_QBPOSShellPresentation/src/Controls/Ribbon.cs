/*
 * Lays child elements out in one row or column, like a stack panel, and shares a limited length
 * among them by an attached priority. Measuring first asks every child for its natural size. It
 * then hands out the available length tier by tier (Normal, then Optional, then Filler), falling
 * back to explicit, minimum or evenly split sizes when a tier does not fit, and measures squeezed
 * children again. Arranging then stacks children end to end by their desired sizes and gives any
 * spare length evenly to Filler children. Orientation picks the stacking axis, and each child
 * spans the whole cross axis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.Controls
{
    /// <summary>
    /// Panel whose children share its length by priority; the stacking direction defaults to
    /// Vertical.
    /// </summary>
    public class Ribbon : Panel
    {


        #region RibbonPanelMembers
        /// <summary>
        /// Per-child working copy used only in ArrangeOverride: desired starts as the child's
        /// DesiredSize along the stacking axis and grows when spare space goes to Filler children.
        /// </summary>
        private struct ArrangePos
        {
            // desired is changed 
            public Double desired;
            // priority is changed
            public ElasticPriority priority;
        }

        /// <summary>
        /// Per-child bookkeeping for MeasureOverride. Every length is along the stacking axis and
        /// NaN means not set. Priority is reset to None once the child has a final size, so later
        /// passes and tiers skip it.
        /// </summary>
        private struct PrioritySize
        {
            // final size
            public Double final;
            // desirence size from Measure
            public Double desired;
            // from FrameworkElement
            public Double fix;
            // from FrameworkElement
            public Double min;
            // from FrameworkElement
            public Double max;
            // priority
            public ElasticPriority priority;
            // true => Measure on last
            public bool resize;
        }

        /// <summary> Orientation property. </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation",
            typeof(Orientation),
            typeof(Ribbon),
            new FrameworkPropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Reports Orientation to the Panel base class as its logical orientation; both layout
        /// passes read the axis through LogicalOrientation.
        /// </summary>
        protected override bool HasLogicalOrientation { get { return true; } }
        protected override System.Windows.Controls.Orientation LogicalOrientation { get { return Orientation; } }

        /// <summary> Gets or sets the Orientation property. </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        #endregion

        /// <summary>
        /// Attached to children to choose the tier they are sized in when length is short; a child
        /// without it counts as Normal.
        /// </summary>
        public static readonly DependencyProperty PriorityProperty = DependencyProperty.RegisterAttached(
            "Priority",
            typeof(ElasticPriority),
            typeof(Ribbon),
            new FrameworkPropertyMetadata(ElasticPriority.Normal));

        /// <summary>
        /// Order in which MeasureOverride hands out length. None is not yielded, so collapsed and
        /// already sized children never join a tier.
        /// </summary>
        public static IEnumerable<ElasticPriority> PriorityHighToLow()
        {
            yield return ElasticPriority.Normal;
            yield return ElasticPriority.Optional;
            yield return ElasticPriority.Filler;
        }

        public static ElasticPriority GetPriority(DependencyObject d)
        {
            return (ElasticPriority)d.GetValue(PriorityProperty);
        }

        public static void SetPriority(DependencyObject d, ElasticPriority value)
        {
            d.SetValue(PriorityProperty, value);
        }

        /// <summary>
        /// Gives each child a final length along the stacking axis tier by tier and measures again
        /// the children given less than they wanted. The size returned is the constraint with its
        /// infinite sides resolved.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            /*
            * measure all elements - request desired size
            * chose schedule for priorities
            * 	initial: Normal, then Optional, then filler
            * for each priority from schedule
            * 	if all of them fit sum space in provided direction then
            * 		arrange all elements with using fix: (true)one size, (false)filler
            * 	else
            * 		arrange all 
            *       elements that have desired size <= equal(rest of required space/count of rest elements of current Priority) by desired size
            *       elements that have min size <= equal(rest of required space/count of rest elements of current Priority) by min size
            *       elements that have min size > equal(rest of required space/count of rest elements of current Priority) by substraction rest of required space/count of rest elements of current Priority
            * for each element that has resizedesire == true repeate measure with updated constr size
            * */
            {
                Orientation orientation = LogicalOrientation;
                double wanted = 0;
                double hmax = 0;
                PrioritySize[] sizes = new PrioritySize[this.InternalChildren.Count];
                for (int i = 0; i < this.InternalChildren.Count; ++i)
                {
                    UIElement child = this.InternalChildren[i];
                    // Each child is first measured with the panel's whole constraint, so
                    // DesiredSize holds its natural size; squeezed children are measured again at
                    // the end.
                    child.Measure(constraint);
                    sizes[i].resize = false;
                    sizes[i].desired = (orientation == Orientation.Vertical) ? child.DesiredSize.Height : child.DesiredSize.Width;
                    // Collapsed children get None, so no tier touches them.
                    sizes[i].priority = (child.Visibility == Visibility.Collapsed) ? ElasticPriority.None : GetPriority(child);
                    if (child is FrameworkElement)
                    {
                        FrameworkElement fe = (FrameworkElement)child;
                        // WPF leaves Height and Width as NaN when unset, so fix is NaN unless the
                        // child has an explicit size along the axis.
                        sizes[i].fix = (orientation == Orientation.Vertical) ? fe.Height : fe.Width;
                        sizes[i].min = (orientation == Orientation.Vertical) ? fe.MinHeight : fe.MinWidth;
                        sizes[i].max = (orientation == Orientation.Vertical) ? fe.MaxHeight : fe.MaxWidth;
                        // An unbounded maximum and a zero minimum are both turned into NaN, so all
                        // three limits use NaN for not set.
                        if (sizes[i].max == Double.PositiveInfinity)
                            sizes[i].max = Double.NaN;
                        // A zero MinWidth or MinHeight (the WPF default) is turned into NaN,
                        // so "no minimum" is tested the same way.
                        if (sizes[i].min == 0)
                            sizes[i].min = Double.NaN;
                    }
                    else
                    {
                        sizes[i].fix = Double.NaN;
                        sizes[i].min = Double.NaN;
                        sizes[i].max = Double.NaN;
                    }
                    sizes[i].final = Double.NaN;
                    // wanted is the total natural length and hmax the largest cross-axis size;
                    // they replace an infinite constraint below.
                    wanted += (orientation == Orientation.Vertical) ? child.DesiredSize.Height : child.DesiredSize.Width;
                    Double lmax = (orientation == Orientation.Vertical) ? child.DesiredSize.Width : child.DesiredSize.Height;
                    if (hmax < lmax)
                        hmax = lmax;
                }
                // Under an infinite constraint the panel takes the summed natural length along the
                // axis and the largest child size across it.
                if (orientation == Orientation.Vertical)
                {
                    if (constraint.Width == Double.PositiveInfinity)
                        constraint.Width = hmax;
                    if (constraint.Height == Double.PositiveInfinity)
                        constraint.Height = wanted;
                }
                else
                {
                    if (constraint.Width == Double.PositiveInfinity)
                        constraint.Width = wanted;
                    if (constraint.Height == Double.PositiveInfinity)
                        constraint.Height = hmax;
                }

                // rest is the length still unassigned; each tier subtracts what it hands out.
                Double rest = (orientation == Orientation.Vertical) ? constraint.Height : constraint.Width;
                foreach (ElasticPriority prior in PriorityHighToLow())
                {
                    // Once rest is used up, lower tiers get nothing: their final stays NaN and
                    // resize false, so they are not measured again.
                    if (rest <= 0)
                    {
                        break;
                    }
                    // count is the summed desired length of this tier, not a number of children;
                    // filteredCount is how many children are in it.
                    Double count = 0;
                    int filteredCount = 0;
                    for (int i = 0; i < sizes.Length; ++i)
                    {
                        if (sizes[i].priority == prior)
                        {
                            count += sizes[i].desired;
                            ++filteredCount;
                        }
                    }
                    if (filteredCount == 0)
                        continue;
                    // The test is strictly less, so a tier whose sum equals rest goes through the
                    // sharing path below. Normal and Optional children in a tier that fits keep
                    // their desired length.
                    if (count < rest)
                    {
                        for (int i = 0; i < sizes.Length; ++i)
                        {
                            if (sizes[i].priority == prior)
                            {
                                if (prior != ElasticPriority.Filler)
                                {
                                    sizes[i].final = sizes[i].desired;
                                    rest -= sizes[i].final;
                                    sizes[i].priority = ElasticPriority.None;
                                }
                                else
                                {
                                    // A Filler child with neither an explicit size nor a maximum
                                    // keeps priority Filler and final NaN here; it gets its share
                                    // of the leftover space in ArrangeOverride instead.
                                    if (!Double.IsNaN(sizes[i].fix))
                                    {    // если явно задан размер - все равно задаем точно желаемый размер в силу фильтра
                                        sizes[i].final = sizes[i].fix;
                                        rest -= sizes[i].final;
                                        sizes[i].priority = ElasticPriority.None;
                                    }
                                    if (!Double.IsNaN(sizes[i].max))
                                    {    // если явно указан максимальный размер, то считаем что нам достаточно этого размера для отображения всего содержимого
                                        sizes[i].final = sizes[i].max;
                                        rest -= sizes[i].final;
                                        sizes[i].priority = ElasticPriority.None;
                                    }
                                    // filler
                                }
                            }
                        }
                    }
                    else
                    {
                        // The tier does not fit, so it is shared out in rounds. Each round
                        // computes avg = rest / children left and starts over once a pass settles
                        // any child. Example: rest 100 and three Optional children wanting 30, 50
                        // and 60 with no limits. avg 33.3 settles the 30 (rest 70), then avg 35
                        // fits neither 50 nor 60, so both get 35 and are measured again.
                        bool needMore = true;
                        while (needMore)
                        {
                            if (filteredCount <= 0)
                            {
                                break;
                            }
                            Double avg = rest / filteredCount;
                            needMore = false;
                            // first we set to stable size of those who having it
                            for (int i = 0; i < sizes.Length; ++i)
                            {
                                // Pass one handles children with an explicit size. They keep their
                                // length if that size fits in rest or they are Normal; otherwise
                                // they get 0 and are measured again.
                                if (sizes[i].priority == prior && !Double.IsNaN(sizes[i].fix))
                                {
                                    if (sizes[i].fix <= rest || prior == ElasticPriority.Normal)
                                    {
                                        // The final length is the measured desired length, not fix
                                        // itself.
                                        sizes[i].final = sizes[i].desired;
                                        rest -= sizes[i].final;
                                    }
                                    else
                                    {
                                        sizes[i].final = 0;
                                        sizes[i].resize = true;
                                    }
                                    needMore = true;
                                    sizes[i].priority = ElasticPriority.None;
                                    --filteredCount;
                                }
                            }
                            // Pass two runs only when no explicitly sized child was left: children
                            // whose desired length is within the even share keep it, which leaves
                            // more room for the others.
                            if (!needMore)
                            {
                                for (int i = 0; i < sizes.Length; ++i)
                                {
                                    if (sizes[i].priority == prior && sizes[i].desired <= avg)
                                    {
                                        needMore = true;
                                        sizes[i].final = sizes[i].desired;
                                        rest -= sizes[i].final;
                                        sizes[i].priority = ElasticPriority.None;
                                        --filteredCount;
                                    }
                                }
                                if (!needMore)
                                {
                                    // Pass three gives children with a minimum, and every Normal
                                    // child, that minimum if it still fits in rest, else 0.
                                    // Children are taken in order, so earlier ones claim length
                                    // first. A Normal child without a minimum has min NaN, the
                                    // comparison is false, and it gets 0.
                                    for (int i = 0; i < sizes.Length; ++i)
                                    {
                                        if (sizes[i].priority == prior)
                                        {
                                            // если есть минимальный размер
                                            if (!Double.IsNaN(sizes[i].min) || prior == ElasticPriority.Normal)
                                            {
                                                if (sizes[i].min <= rest)
                                                {
                                                    sizes[i].final = sizes[i].min;
                                                    rest -= sizes[i].final;
                                                }
                                                else
                                                {
                                                    sizes[i].final = 0;
                                                }
                                                sizes[i].resize = true;
                                                needMore = true;
                                                sizes[i].priority = ElasticPriority.None;
                                                --filteredCount;
                                            }
                                        }
                                    }
                                    if (!needMore)
                                    {
                                        // Pass four gives every child still in the tier the even
                                        // share avg. This empties the tier, so needMore stays
                                        // false and the loop ends.
                                        for (int i = 0; i < sizes.Length; ++i)
                                        {
                                            if (sizes[i].priority == prior)
                                            {
                                                sizes[i].final = avg;
                                                rest -= sizes[i].final;
                                                sizes[i].priority = ElasticPriority.None;
                                                --filteredCount;
                                                sizes[i].resize = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                {
                    {
                        // Children marked resize whose final length is below their natural one are
                        // measured again with final as the axis limit and the resolved cross size,
                        // so their DesiredSize, which ArrangeOverride reads, is recomputed for the
                        // smaller length.
                        for (int i = 0; i < sizes.Length; ++i)
                        {
                            if (sizes[i].resize)
                            {
                                UIElement c = this.InternalChildren[i];
                                if (sizes[i].desired > sizes[i].final)
                                {
                                    c.Measure(orientation == Orientation.Vertical ?
                                        new Size(constraint.Width, sizes[i].final) :
                                        new Size(sizes[i].final, constraint.Height)
                                        );
                                }
                            }
                        }
                        // The panel reports the constraint itself, with infinite sides resolved,
                        // rather than the sum of the final lengths.
                        return constraint;
                    }
                }
            }
        }

        /// <summary>
        /// Lays children out from their DesiredSize as left by MeasureOverride; the final lengths
        /// computed there reach this method only through that second measuring.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Orientation orientation = LogicalOrientation;
            ArrangePos[] poss = new ArrangePos[this.InternalChildren.Count];
            for (int i = 0; i < poss.Length; ++i)
            {
                UIElement child = this.InternalChildren[i];
                poss[i].desired = (orientation == Orientation.Vertical) ? child.DesiredSize.Height : child.DesiredSize.Width;
                // Priority is read again here only to tell collapsed children (None) and Fillers
                // apart.
                poss[i].priority = (child.Visibility == Visibility.Collapsed) ? ElasticPriority.None : GetPriority(child);
            }

            // totalDesired holds the length available along the stacking axis.
            Double totalDesired = (orientation == Orientation.Vertical) ? arrangeSize.Height : arrangeSize.Width;
            Double allDesired = 0;

            for (int i = 0; i < poss.Length; ++i)
            {
                // only for elements that are not collapsed
                if (poss[i].priority != ElasticPriority.None)
                {
                    allDesired += poss[i].desired;
                }
            }
            // Spare length is split evenly among Filler children. Example: 300 available and
            // children wanting 80, 120 and a Filler wanting 40 leave 60 spare, so the Filler grows
            // to 100. With no Filler the spare length stays empty at the end, and when children
            // want more than is available nothing is shrunk.
            if (allDesired < totalDesired)
            {
                int fillerCount = 0;
                for (int i = 0; i < poss.Length; ++i)
                {
                    if (poss[i].priority == ElasticPriority.Filler)
                    {
                        ++fillerCount;
                    }
                }
                if (fillerCount > 0)
                {
                    Double avgInc = (totalDesired - allDesired) / fillerCount;
                    for (int i = 0; i < poss.Length; ++i)
                    {
                        if (poss[i].priority == ElasticPriority.Filler)
                        {
                            poss[i].desired += avgInc;
                        }
                    }
                }

            }
            // Children are placed end to end from offset 0 in child order, each spanning the full
            // cross size; WPF gives collapsed children a zero desired size, so they take no room.
            Double last = 0;
            for (int i = 0; i < InternalChildren.Count; ++i)
            {
                UIElement element = InternalChildren[i];
                element.Arrange(((orientation == Orientation.Vertical) ?
                    new Rect(new Point(0, last), new Size(arrangeSize.Width, poss[i].desired)) :
                    new Rect(new Point(last, 0), new Size(poss[i].desired, arrangeSize.Height))));
                last += poss[i].desired;
            }
            // The full arrange size is returned even when the children run past it.
            return arrangeSize;
        }
    }
}
