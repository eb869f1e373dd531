/*
 * Combines progress sources into one value: MultiProgress averages its children's GetProgress
 * results, weighted by each child's Relevance.
 */
using System;
using System.Collections.Generic;

public abstract class IProgress
{
    public int Relevance;

    public abstract double GetProgress();
}

public class MultiProgress : IProgress
{
    List<IProgress> childers = new List<IProgress>();

    public MultiProgress()
    {
        Relevance = 1;
    }

    public MultiProgress(int r)
    {
        Relevance = r;
    }

    public void AddChildProgress(IProgress progress)
    {
        if (progress != null)
            childers.Add(progress);
    }

    override public double GetProgress()
    {
        double retVal = 0;
        int denominator = 0;
        foreach (IProgress child in childers)
        {
            denominator += child.Relevance;
            // Example: a child at 0.5 with relevance 1 and one at 1.0 with relevance 3 give (0.5 +
            // 3.0) / 4 = 0.875.
            retVal += child.GetProgress() * child.Relevance;
        }

        // With no children, or with every relevance at zero, the result stays 0.
        if (denominator != 0)
            retVal /= denominator;

        return retVal;
    }

    override public string ToString()
    {
        return "Progress = " + GetProgress()*100 + "% Relevance = " + Relevance;
    }
}
