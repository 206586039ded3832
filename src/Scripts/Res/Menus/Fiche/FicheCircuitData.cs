/// <summary>
/// Classe de style pour le menu "FicheCircuit" (mêmes clés que la fiche rando)
/// </summary>
public class FicheCircuitStyle : FicheRandoStyle
{
	public FicheCircuitStyle(string name, InfosType type, string description) : base(name, type, description)
	{
	}

	public override string GetRefClassName() { return "FicheCircuit"; }
}

public class FicheCircuitData : FicheRandoData
{
	public FicheCircuitData(string name, InfosType type, string desc, FicheCircuitData parent = null) : base(name, type, desc, parent)
	{
	}

	public override string GetRefClassName() { return "FicheCircuit"; }
}
