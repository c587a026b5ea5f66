// Stand-in for the PMI enums of the Spatial 3D InterOp library, which no registry serves. The
// PMI helpers of 007 (Module1) only cast numbers to these types and switch on them, so they are
// plain int enums without named members.

public enum SPAIopPMIDimensionSubType { }

public enum SPAIopPMIUnit { }

public enum SPAIopPMIToleranceValueType { }

public enum SPAIopPMIToleranceType { }

public enum SPAIopPMIRoughnessApplicabilityType { }

public enum SPAIopPMIRoughnessObtentionType { }

public enum SPAIopPMIToleranceModifier { }

public enum SPAIopPMIDatumTargetType { }

public enum SPAIopEntityType { }
