// The service wizard's Parameters step's client object: the wizard's and the Parameters control's
// code-behind (Services_Wizard.aspx.cs, ServiceParameters.ascx.cs) set the image service's
// parameters and the step's texts and ids on it.
var ServiceParameters = {};
